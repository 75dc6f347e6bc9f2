using System.Collections.Generic;

namespace Daltetia.TuneDriveModule.Module
{
    /// <summary>
    /// AddRange for the observable collections and sort descriptions this module fills.
    /// </summary>
    internal static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
