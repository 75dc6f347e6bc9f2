using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Daltetia.OemModulePreset.Features.Module
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, in order, so an observable collection raises one change per item.
        /// </summary>
        internal static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
