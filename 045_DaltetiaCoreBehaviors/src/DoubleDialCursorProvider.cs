using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Daltetia.Data;

namespace Daltetia.Core.Behaviors
{
    /// <summary>
    /// Dial cursor over a list of quantised double steps: the dial moves the index, and every index
    /// change writes that step's value through the setter.
    /// </summary>
    public class DoubleDialCursorProvider : IDialBehaviourCursorProvider, INotifyPropertyChanged
    {
        private readonly List<IQuantisedDoubleValue> _range;
        private readonly Func<double> _getValue;
        private readonly Action<double> _setValue;
        private int _index;

        public DoubleDialCursorProvider(IReadOnlyList<IQuantisedItem> range, Func<double> getValue, Action<double> setValue)
        {
            _range = range.Cast<IQuantisedDoubleValue>().ToList();
            _getValue = getValue;
            _setValue = setValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int LastIndex => _range.Count - 1;

        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged();
                    _setValue(_range[_index].Value);
                }
            }
        }

        /// <summary>
        /// Puts the cursor on the step nearest to the current value (a tie goes to the lower step)
        /// and writes that step's value back.
        /// </summary>
        public void Situate()
        {
            var value = _getValue();
            if (_range.Count == 0 || double.IsNaN(value))
            {
                throw new InvalidOperationException($"Cannot Find Corrective Quantized Values. [value = {value}]");
            }

            var nearest = 0;
            for (var i = 1; i < _range.Count; i++)
            {
                if (System.Math.Abs(_range[i].Value - value) < System.Math.Abs(_range[nearest].Value - value))
                {
                    nearest = i;
                }
            }

            _index = nearest;
            OnPropertyChanged(nameof(Index));
            _setValue(_range[nearest].Value);
        }

        public int MoveLeft(int count) => MoveTo(_index - count);

        public int MoveRight(int count) => MoveTo(_index + count);

        private int MoveTo(int index) => Index = System.Math.Max(0, System.Math.Min(LastIndex, index));

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
