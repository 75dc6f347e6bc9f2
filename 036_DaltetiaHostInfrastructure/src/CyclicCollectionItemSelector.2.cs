/*
 * Finds the neighbour to the left or right of the selected item in a collection, wrapping around
 * at either end, and returns it together with the other items. The selected item is the first one
 * the predicate accepts. If the lookup yields null, the first item is returned instead. For
 * example, with [A, B, C] and B selected, LeftOfSelected gives A with others [B, C]. With A
 * selected, it wraps to C.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Holds the collection and predicate it was given and reads them on every call, so changes to
    /// either show up in later results.
    /// </summary>
    public sealed class CyclicCollectionItemSelector<T>
    {
        public CyclicCollectionItemSelector(Collection<T> collection, Func<T, bool> isSelectedPredicate)
        {
            _collection = collection;
            _isSelectedPredicate = isSelectedPredicate;
            _emptyList = new List<T>();
        }

        public SelectionResult LeftOfSelected()
        {
            // An empty collection gives a default neighbour and a null OtherMembers, not an empty
            // sequence.
            if (_collection.Any() == false) return new SelectionResult(default(T), default(IEnumerable<T>));

            // A single item is returned whatever the predicate says, with an empty list of others.
            if (_collection.Count == 1) return new SelectionResult(_collection.First(), _emptyList);

            var selected = _collection.FirstOrDefault(i => _isSelectedPredicate.Invoke(i));

            if (selected == null) return Build(_collection.First());

            // The first-position check uses reference identity, while IndexOf below uses the
            // collection's equality. The leftmost item wraps to the last.
            if (ReferenceEquals(_collection.First(), selected)) return Build(_collection.Last());

            int index = _collection.IndexOf(selected) - 1;

            return Build(_collection[index]);
        }

        public SelectionResult RightOfSelected()
        {
            if (!_collection.Any()) return new SelectionResult(default(T), default(IEnumerable<T>));

            if (_collection.Count == 1) return new SelectionResult(_collection.First(), _emptyList);

            var selected = _collection.FirstOrDefault(i => _isSelectedPredicate.Invoke(i));

            if (selected == null) return Build(_collection.First());

            // The rightmost item wraps back to the first, so [A, B, C] with C selected gives A.
            if (ReferenceEquals(_collection.Last(), selected)) return Build(_collection.First());

            int index = _collection.IndexOf(selected) + 1;


            return Build(_collection[index]);
        }

        public sealed class SelectionResult
        {
            public T Neighbour { get; }
            public bool NeighbourFound { get; }
            public IEnumerable<T> OtherMembers { get; }

            internal SelectionResult(T member, IEnumerable<T> otherMembers)
            {
                // NeighbourFound only tests the member against null.
                NeighbourFound = (member != null);
                OtherMembers = otherMembers;
                Neighbour = member;
            }
        }

        private SelectionResult Build(T member)
        {
            // Except is evaluated lazily against the live collection when OtherMembers is
            // enumerated. It drops every item equal to the member and yields the rest without
            // duplicates.
            return new SelectionResult(member, _collection.Except(new[] { member }));
        }

        private Collection<T> _collection;
        private Func<T, bool> _isSelectedPredicate;
        private List<T> _emptyList;
    }
}
