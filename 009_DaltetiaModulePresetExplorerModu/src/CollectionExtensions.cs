namespace Daltetia.ModulePreset.Explorer.Module
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    internal static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, so each raises its own change notification.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
