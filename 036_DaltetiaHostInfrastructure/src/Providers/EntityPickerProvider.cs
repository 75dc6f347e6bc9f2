/*
 * Looks up entities by type in a fixed snapshot of the given items. FetchOne requires exactly one
 * match and throws when there are none or several. TryFetchOne with an out parameter returns false
 * for none but still throws for several. The parameterless TryFetchOne throws for none and returns
 * the first of several.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class EntityPickerProvider
    {
        readonly ReadOnlyCollection<EntityBase> _items;

        public EntityPickerProvider(IEnumerable<EntityBase> items)
        {
            // Copied once, so later changes to the source sequence are not seen.
            _items = items.ToList().AsReadOnly();
        }

        public T FetchOne<T>()
        {
            var matches = Matches<T>();
            if (matches.Count == 0)
                throw new InvalidOperationException("Collection does not contain item of type " + typeof(T).FullName);
            return Single(matches);
        }

        public bool TryFetchOne<T>(out T match)
        {
            var matches = Matches<T>();
            if (matches.Count == 0)
            {
                match = default(T);
                return false;
            }
            match = Single(matches);
            return true;
        }

        public T TryFetchOne<T>()
        {
            var matches = Matches<T>();
            if (matches.Count == 0)
                throw new InvalidOperationException("Collection does not contain item of type " + typeof(T).FullName);
            return matches[0];
        }

        /// <summary>
        /// OfType tests the runtime type, so subclasses and implementations of T also match, and
        /// null items are skipped.
        /// </summary>
        List<T> Matches<T>() => _items.OfType<T>().ToList();

        static T Single<T>(List<T> matches)
        {
            if (matches.Count > 1)
                throw new InvalidOperationException(String.Format("Collection contains {0} items of type {1}, at most one was expected", matches.Count, typeof(T).FullName));
            return matches[0];
        }
    }

}
