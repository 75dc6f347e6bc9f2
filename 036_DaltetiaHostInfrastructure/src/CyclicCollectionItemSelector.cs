/*
 * Finds the neighbour of the currently selected item in a collection, wrapping around at either
 * end. Each call takes the first item that satisfies the predicate and steps one position left or
 * right. Stepping past the first or last item wraps to the other end, and when nothing is selected
 * the first item is returned. The result pairs the neighbour with every other member, and the
 * collection is read afresh on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.Host.Infrastructure
{
    public sealed class CyclicCollectionItemSelector<T>
    {
        private readonly Collection<T> _collection;
        private readonly Func<T, bool> _isSelectedPredicate;
        private readonly List<T> _emptyList;

        public CyclicCollectionItemSelector(Collection<T> collection, Func<T, bool> isSelectedPredicate)
        {
            _collection = collection;
            _isSelectedPredicate = isSelectedPredicate;
            _emptyList = new List<T>();
        }

        private SelectionResult Build(T member)
        {
            // Except uses default equality and yields distinct elements, so every copy equal to
            // the member is left out and duplicate items appear only once.
            return new SelectionResult(member, _collection.Except(new[] { member }));
        }

        public SelectionResult LeftOfSelected()
        {
            // An empty collection yields a default neighbour with null OtherMembers instead of an
            // empty sequence.
            if (!_collection.Any()) return new SelectionResult(default(T), null);
            // A single item is its own neighbour, with no other members.
            if (_collection.Count == 1) return new SelectionResult(_collection.First(), _emptyList);
            var selected = _collection.FirstOrDefault(i => _isSelectedPredicate(i));
            if (selected == null) return Build(_collection.First());
            if ((object)_collection.First() == (object)selected) return Build(_collection.Last());
            var selectedIndex = _collection.IndexOf(selected);
            var candidateIndex = selectedIndex - 1;
            // With [A, B, C] and B selected, index 1 gives candidate 0, so A; the selected-first
            // case was wrapped to C above, so the index never goes below zero.
            return Build(_collection[candidateIndex]);
        }

        public SelectionResult RightOfSelected()
        {
            if (!_collection.Any()) return new SelectionResult(default(T), null);
            if (_collection.Count == 1) return new SelectionResult(_collection.First(), _emptyList);
            var selected = _collection.FirstOrDefault(i => _isSelectedPredicate(i));
            if (selected == null) return Build(_collection.First());
            if ((object)_collection.Last() == (object)selected) return Build(_collection.First());
            var selectedIndex = _collection.IndexOf(selected);
            var candidateIndex = selectedIndex + 1;
            // With [A, B, C] and B selected, the result is C; a selected last item was already
            // wrapped to A, so the index stays in range.
            return Build(_collection[candidateIndex]);
        }

        public sealed class SelectionResult
        {
            public T Neighbour { get; }
            public bool NeighbourFound { get; }
            public IEnumerable<T> OtherMembers { get; }

            internal SelectionResult(T member, IEnumerable<T> otherMembers)
            {
                NeighbourFound = member != null;
                OtherMembers = otherMembers;
                Neighbour = member;
            }
        }
    }
}
