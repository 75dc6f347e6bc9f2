namespace Daltetia.Firmware.Update.Module.ViewModel
{
    using System.Collections.Generic;

    internal static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, in order.
        /// </summary>
        internal static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
