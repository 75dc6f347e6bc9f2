using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Daltetia.Core.Behaviors
{
    /// <summary>
    /// Dial cursor over a list of items (e.g. supported filters): the dial moves the index, and every
    /// index change writes that item through the setter.
    /// </summary>
    public sealed class IndexedDialCursorProvider<T> : IDialBehaviourCursorProvider, INotifyPropertyChanged
    {
        private readonly List<T> _items;
        private readonly Func<T> _getValue;
        private readonly Action<T> _setValue;
        private int _index;

        public IndexedDialCursorProvider(IEnumerable<T> items, Func<T> getValue, Action<T> setValue)
        {
            _items = items.ToList();
            _getValue = getValue;
            _setValue = setValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int LastIndex => _items.Count - 1;

        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged();
                    _setValue(_items[_index]);
                }
            }
        }

        /// <summary>
        /// Puts the cursor on the current item; an item not in the list leaves the cursor where it is.
        /// </summary>
        public void Situate()
        {
            var index = _items.IndexOf(_getValue());
            if (index >= 0 && index != _index)
            {
                _index = index;
                OnPropertyChanged(nameof(Index));
            }
        }

        public int MoveLeft(int count) => MoveTo(_index - count);

        public int MoveRight(int count) => MoveTo(_index + count);

        private int MoveTo(int index) => Index = System.Math.Max(0, System.Math.Min(LastIndex, index));

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
