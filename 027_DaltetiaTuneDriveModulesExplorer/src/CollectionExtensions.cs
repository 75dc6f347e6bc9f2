using System.Collections.Generic;

namespace Daltetia.TuneDriveModules.Explorer.Module;

internal static class CollectionExtensions
{
    /// <summary>
    /// Adds the items one by one, so an observable collection raises one change per item.
    /// </summary>
    internal static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
