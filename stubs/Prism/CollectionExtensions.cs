// Stand-in for Prism 6 (not served by NuGet here): the collection helper the program calls on its
// observable collections.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items one by one, in order, and returns the collection.</summary>
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}
