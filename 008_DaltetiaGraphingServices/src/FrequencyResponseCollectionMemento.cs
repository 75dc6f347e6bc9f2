/*
 * Takes a snapshot of a curve's responses, keyed by item instance. Restore writes each value back
 * to its item and raises the source's Altered once.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Graphing.Services {
  class FrequencyResponseCollectionMemento:IMemento {
    FrequencyResponseCollection source;
    internal Dictionary<FrequencyResponseItem, double> memo;
    internal FrequencyResponseCollectionMemento( FrequencyResponseCollection source ) {
      this.source = source; memo = source.ToDictionary( k => k, v=>v.Response );
    }

    public void Restore() {
      memo.ToList().ForEach( i => i.Key.Response = i.Value );
      source.OnRaiseAltered();
    }
  }
}
