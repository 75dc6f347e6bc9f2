/*
 * Snapshots each item's response in a collection, then puts them back on Restore and raises
 * Altered on the source. Items are keyed by reference, so the values go back to the same item
 * objects even after the collection has been re-evaluated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Graphing.Services
{
    public interface IMemento
    {
        void Restore();
    }

    internal class FrequencyResponseCollectionMemento : IMemento
    {
        private FrequencyResponseCollection source;
        internal Dictionary<FrequencyResponseItem, double> memo;

        internal FrequencyResponseCollectionMemento(FrequencyResponseCollection source)
        {
            this.source = source;
            this.memo = source.ToDictionary(k => k, v => v.Response);
        }

        public void Restore()
        {
            memo.ToList().ForEach(i => i.Key.Response = i.Value);
            source.OnRaiseAltered();
        }
    }
}
