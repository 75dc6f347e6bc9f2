/*
 * Tracks what is currently selected and reports whether a new selection differs from it.
 * CurrentSelectedObject holds one object and compares it by reference. CurrentSelection<T> holds a
 * sequence and switches between two comparison delegates: one for the empty starting state and one
 * for after something has been selected. ItemPickModeNotifier keeps a process-wide pick mode and
 * raises two static events, with a null sender, only when the mode really changes.
 */
using Daltetia.Host.Infrastructure.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Daltetia.Host.Infrastructure
{
    public sealed class CurrentSelectedObject
    {
        private object _current;

        public CurrentSelectedObject()
        {
            _current = null;
        }

        public object Current => _current;

        public void Clear()
        {
            _current = null;
        }

        /// <summary>
        /// Stores newObject and returns true only when it is a different reference. Because == on
        /// object operands ignores any Equals override, an equal but distinct instance still counts
        /// as a change.
        /// </summary>
        public bool CompareExchange(object newObject)
        {
            if (newObject == _current)
            {
                return false;
            }

            _current = newObject;

            return true;
        }
    }

    public sealed class CurrentSelection<T> : IEnumerable<T>
    {
        private IEnumerable<T> _currentSelection;

        private readonly List<T> _initialSelection;
        private readonly Func<IEnumerable<T>, bool> _initialEvaluator;
        private readonly Func<IEnumerable<T>, bool> _evaluator;

        /// <summary>
        /// Points at _initialEvaluator until the first non-empty selection arrives, then at
        /// _evaluator; Clear points it back.
        /// </summary>
        private Func<IEnumerable<T>, bool> _currentEvaluator;

        public CurrentSelection()
        {
            _initialSelection = new List<T>();

            // Runs only in the empty state, so any non-empty selection counts as a change and
            // becomes the current one.
            _initialEvaluator = selection => 
            {
                if (selection != null && selection.Any())
                {
                    _currentEvaluator = _evaluator;
                    _currentSelection = selection;

                    return true;
                }

                return false;
            };
            // Compares the two sequences as sets and then by length. For example, a current {a, b}
            // against a new {b, a} shows no difference in either direction and has equal counts,
            // so it returns false and keeps the old sequence. The pair {a, a, b} and {a, b, b} is
            // also treated as unchanged, because Except ignores duplicates and both counts are 3.
            _evaluator = selection =>
            {
                bool anyNotInCurrentSelection = _currentSelection.Except(selection).Any();
                bool anyNotInSelection = selection.Except(_currentSelection).Any();
                bool countEquals = _currentSelection.Count() == selection.Count();

                bool changed = anyNotInCurrentSelection || anyNotInSelection || !countEquals;

                if (changed)
                {
                    _currentSelection = selection;
                }

                return changed;
            };
            _currentEvaluator = _initialEvaluator;

            _currentSelection = _initialSelection;
        }

        public bool CompareExchange(IEnumerable<T> selection)
        {
            // Rejects an empty selection, so the stored selection is either the initial empty list
            // or a non-empty sequence; call Clear to return to empty.
            if (!selection.Any())
                throw new ArgumentException();

            return _currentEvaluator(selection);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _currentSelection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _currentSelection.GetEnumerator();
        }

        public void Clear()
        {
            _currentSelection = _initialSelection;
            _currentEvaluator = _initialEvaluator;
        }
    }

    public static class ItemPickModeNotifier
    {
        public static event EventHandler<SelectedPickModeChangedEventArgs> Changed;
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        private static ItemPickMode _selectionMode;
        private static ItemPickMode _previousSelectionMode;

        static ItemPickModeNotifier()
        {
            _selectionMode = ItemPickMode.SinglePick;
            _previousSelectionMode = ItemPickMode.SinglePick;
        }

        public static ItemPickMode SelectionMode
        {
            get => _selectionMode;

            set
            {
                if (_selectionMode != value)
                {
                    // Saves the old mode before overwriting it, so the Changed arguments carry
                    // both From and To.
                    _previousSelectionMode = _selectionMode;
                    _selectionMode = value;

                    MulticastEventer.CallAllAndCatch(StaticPropertyChanged, null, new PropertyChangedEventArgs(nameof(SelectionMode)));
                    MulticastEventer.CallAllAndCatch(Changed, null, new SelectedPickModeChangedEventArgs(_previousSelectionMode, _selectionMode));
                }
            }
        }
    }

    public sealed class SelectedPickModeChangedEventArgs : EventArgs
    {
        public ItemPickMode From { get; }
        public ItemPickMode To { get; }

        internal SelectedPickModeChangedEventArgs(ItemPickMode from, ItemPickMode to)
        {
            From = from;
            To = to;
        }
    }
}
