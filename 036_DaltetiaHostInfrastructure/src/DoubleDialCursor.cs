namespace Daltetia.Host.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Daltetia.Core.Behaviors;
    using Daltetia.Data;

    /// <summary>
    ///     Specializes an <see cref="IQuantisedDoubleValue"/> cursor.
    /// </summary>
    [DebuggerDisplay("{SelectedItemInfo}    {_count} item(s) Range: {_firstItem.Value} ..{_lastItem.Value}")]
    [System.Obsolete("use: Daltetia.Core.Behaviors.DoubleDialCursorProvider")]
    public sealed class DoubleDialCursor : Prism.Mvvm.BindableBase, IDialBehaviourCursorProvider
    {
        private List<IQuantisedDoubleValue> _range;
        private int _lastIndex;
        private readonly int _count;
        private readonly IQuantisedDoubleValue _firstItem;
        private readonly IQuantisedDoubleValue _lastItem;
        private Func<double> _getValue;
        private Action<double> _setValue;
        private int _index;
        private IQuantisedDoubleValue _selectedItem;

        /// <summary>Initializes a new instance of the <see cref="DoubleDialCursor"/> class.</summary>
        /// <param name="range">The range.</param>
        /// <param name="getValue">The get value.</param>
        /// <param name="setValue">The set value.</param>
        public DoubleDialCursor(IReadOnlyList<IQuantisedItem> range, Func<double> getValue, Action<double> setValue)
        {
            // Every item must implement IQuantisedDoubleValue or this cast throws
            // InvalidCastException; an empty range makes First() below throw
            // InvalidOperationException.
            _range = range.Select(i => (IQuantisedDoubleValue)i).ToList();

            _firstItem = ((IQuantisedDoubleValue)range.First());
            _lastItem = ((IQuantisedDoubleValue)range.Last());
            // The upper bound for MoveRight comes from the last item's own Index, not from the
            // list count, so both only agree when item indices run 0..Count-1 in list order.
            _lastIndex = _lastItem.Index;
            _count = range.Count();
            _getValue = getValue;
            _setValue = setValue;
        }

        /// <summary>Gets the selected item info.</summary>
        public string SelectedItemInfo
        {
            get
            {
                if (_selectedItem == null)
                    return @"nothing selected yet";
                // The cast to IQuantisedItem assumes the selected item implements both interfaces,
                // as every item from the constructor's range must.
                return @"Index: " + _selectedItem.Index + @"  Real world value: " + _selectedItem.Value + @"  Garsanix value: " + ((IQuantisedItem)_selectedItem).GarsanixValue;

            }
        }

        /// <summary>
        ///     Situates the cursor which may be the associated position of the value or the one just greater than it.
        /// </summary>
        public void Situate()
        {
            // Reads the current value through the getter and writes the snapped value back through
            // the setter, so the bound value always ends on an allowed step unless only a greater
            // step exists.
            double incomingValue = _getValue();
            IQuantisedDoubleValue foundGreater = null;
            int foundGreaterIndex = -1;
            IQuantisedDoubleValue foundLesser = null;
            int foundLesserIndex = -1;

            for (int i = 0; i < _range.Count; i++)
            {
                IQuantisedDoubleValue value = _range[i];
                double option = value.Value;
                // Strictly-less and strictly-greater tests leave equality to the middle branch, so
                // an exact match is never recorded as lesser or greater.
                if (option < incomingValue && (foundLesser == null || foundLesser.Value < option))
                {
                    // Try to Find Lesser if there is one
                    foundLesser = value;
                    foundLesserIndex = i;
                }
                else if (option == incomingValue)
                {
                    // Quick escape if we have a perfect match. :)
                    Index = i;
                    _selectedItem = value;
                    _setValue(value.Value);
                    return;
                }
                else if (option > incomingValue && (foundGreater == null || foundGreater.Value > option))
                {
                    // Try to Find Greater if there is one
                    foundGreater = value;
                    foundGreaterIndex = i;
                }

                // Regardless of whether or not the value was
                // found -as-yet- break out early if we have found what we need
                if (foundGreater != null && foundLesser != null)
                    break;
            }

            bool foundGreaterBool = (foundGreater != null);
            bool foundLesserBool = (foundLesser != null);

            if (foundGreaterBool && foundLesserBool && (foundGreater != foundLesser))
            {
                // We found both a greater and a lesser, we want the closes value.
                var deltaGreater = (foundGreater.Value - incomingValue);
                var deltaLesser = (incomingValue - foundLesser.Value);

                // A tie goes to the lesser step: with steps 1.0 and 2.0 and input 1.5, both deltas
                // are 0.5 and 1.0 is chosen.
                if (deltaGreater < deltaLesser)
                {
                    Index = foundGreaterIndex;
                    _selectedItem = foundGreater;
                    _setValue(foundGreater.Value);
                }
                else
                {
                    Index = foundLesserIndex;
                    _selectedItem = foundLesser;
                    _setValue(foundLesser.Value);
                }
            }
            else if (foundGreaterBool)
            {
                // We found only greater.
                Index = foundGreaterIndex;
            }
            else if (foundLesserBool)
            {
                // we found only lesser.
                Index = foundLesserIndex;
                _selectedItem = foundLesser;
                _setValue(foundLesser.Value);
            }
            else
            {
                // Reached only when the range is empty, because any value other than NaN is less
                // than, equal to or greater than some step; NaN compares false with everything and
                // also lands here.
                throw new InvalidOperationException($"Cannot Find Corrective Quantized Values. [value = {incomingValue}]");
            }
        }

        /// <summary>
        ///     Situates the cursor which may be the associated position of the value or the one just greater than it.
        /// </summary>
        /// <param name="value">The value to situate.</param>
        public double Situate(double value)
        {
            IQuantisedDoubleValue foundGreater = null;
            int foundGreaterIndex = -1;
            IQuantisedDoubleValue foundLesser = null;
            int foundLesserIndex = -1;

            for (int i = 0; i < _range.Count; i++)
            {
                IQuantisedDoubleValue incomingValue = _range[i];
                double option = incomingValue.Value;
                if (option < value && (foundLesser == null || foundLesser.Value < option))
                {
                    // Try to Find Lesser if there is one
                    foundLesser = incomingValue;
                    foundLesserIndex = i;
                }
                else if (option == value)
                {
                    // Quick escape if we have a perfect match. :)
                    Index = i;
                    _selectedItem = incomingValue;
                    return option;
                }
                else if (option > value && (foundGreater == null || foundGreater.Value > option))
                {
                    // Try to Find Greater if there is one
                    foundGreater = incomingValue;
                    foundGreaterIndex = i;
                }

                // Regardless of whether or not the value was
                // found -as-yet- break out early if we have found what we need
                if (foundGreater != null && foundLesser != null)
                    break;
            }

            bool foundGreaterBool = (foundGreater != null);
            bool foundLesserBool = (foundLesser != null);

            if (foundGreaterBool && foundLesserBool && (foundGreater != foundLesser))
            {
                // We found both a greater and a lesser, we want the closes value.
                var deltaGreater = (foundGreater.Value - value);
                var deltaLesser = (value - foundLesser.Value);

                if (deltaGreater < deltaLesser)
                {
                    Index = foundGreaterIndex;
                    _selectedItem = foundGreater;
                    return foundGreater.Value;
                }
                Index = foundLesserIndex;
                _selectedItem = foundLesser;
                return foundLesser.Value;
            }

            if (foundGreaterBool)
            {
                // We found only greater.
                Index = foundGreaterIndex;
                // As in Situate(), _selectedItem is left unchanged when only a greater step
                // exists.
                return foundGreater.Value;
            }

            if (foundLesserBool)
            {
                // we found only lesser.
                Index = foundLesserIndex;
                _selectedItem = foundLesser;
                return foundLesser.Value;
            }

            throw new InvalidOperationException($"Cannot Find Corrective Quantized Values. [value = {value}]");
        }

        /// <summary>Moves to left (with lower bound checking)</summary>
        /// <param name="count">The count.</param>
        public int MoveLeft(int count)
        {
            int left = _index - count;
            // Clamps at 0, so a count larger than the current index stops at the first step: index
            // 2 moved left by 5 gives 0.
            var clampedLeft = left < 0 ? 0 : left;

            // Nothing is written and no notification is raised when the clamped index equals the
            // current one, so repeated moves at an end are quiet.
            if (clampedLeft != _index)
            {
                _index = clampedLeft;
                _setValue(_range[_index].Value);
                _selectedItem = _range[_index];
                RaisePropertyChanged(@"Index");
            }

            return _index;
        }

        /// <summary>Moves to right (with upper bound checking)</summary>
        /// <param name="count">The count.</param>
        public int MoveRight(int count)
        {
            int right = _index + count;
            // Clamps at _lastIndex: index 8 with _lastIndex 9 moved right by 3 gives 9.
            var clampedRight = right > _lastIndex ? _lastIndex : right;
            if (clampedRight != _index)
            {
                _index = clampedRight;
                _setValue(_range[_index].Value);
                _selectedItem = _range[_index];
                RaisePropertyChanged(@"Index");
            }

            return _index;
        }

        /// <summary>Gets the last index.</summary>
        public int LastIndex => _lastIndex;

        /// <summary>Gets or sets the index.</summary>
        public int Index
        {
            get => _index;

            set
            {
                // The value is written through the setter only on a change of index, so setting
                // the same index does not push the step value again.
                if (_index != value)
                {
                    _index = value;
                    RaisePropertyChanged(@"Index");
                    // Notification is raised before the value is written and before _selectedItem
                    // is updated, so a handler of Index sees the old selected item.
                    _setValue(_range[_index].Value);
                    _selectedItem = _range[_index];
                }
            }
        }
    }
}
