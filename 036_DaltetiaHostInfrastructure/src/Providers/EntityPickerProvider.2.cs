using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Picks items by type from a snapshot taken at construction; later changes to the source
    /// collection are not seen.
    /// </summary>
    public sealed class EntityPickerProvider
    {
        private readonly ReadOnlyCollection<EntityBase> _items;

        /// <summary>
        /// Fetch a single concrete or abstract instance from a collection
        /// </summary>
        /// <typeparam name="T">Concrete or abstract type</typeparam>
        /// <returns>Instance implementing T</returns>
        public T FetchOne<T>()
        {
            try
            {
                // Single throws both when no item matches and when several do, so the rethrown
                // message covers the duplicate case too.
                return _items.OfType<T>().Single();
            }
            catch(InvalidOperationException ex)
            {
                string message = "Collection does not contain item of type " + typeof(T).FullName;
                throw new InvalidOperationException(message, ex);
            }
        }

        /// <summary>
        /// Try to fetch an item of type T
        /// </summary>
        /// <returns>Value indicates whereas matches were found</returns>
        public bool TryFetchOne<T>(out T match)
        {
            var items = _items.OfType<T>().ToList();
            if (!items.Any())
            {
                match = default(T);
                return false;
            }

            if (items.Count() > 1)
                throw new InvalidOperationException();

            match = items.First();
            return true;
        }

        /// <summary>
        /// Unlike the out overload, throws when nothing matches and returns the first of several
        /// matches.
        /// </summary>
        public T TryFetchOne<T>()
        {
            var items = _items.OfType<T>().ToList();
            if (!items.Any())
            {
                throw new InvalidOperationException();
            }
            return items.First();
        }

        public EntityPickerProvider(IEnumerable<EntityBase> items)
        {
            _items = items.ToList().AsReadOnly();
        }
    }
}
