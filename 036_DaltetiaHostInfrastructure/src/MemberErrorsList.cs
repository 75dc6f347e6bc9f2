/*
 * Tracks validation errors per property name and reports each change by calling ErrorsChanged with
 * that name. A property's entry is created by Add and removed by Clear, and it always holds at
 * least one distinct error. Enumeration yields one tuple per property with its errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Host.Infrastructure
{
    public sealed class MemberErrorsList : IEnumerable<Tuple<string, IEnumerable<string>>>
    {
        public MemberErrorsList()
        {
            _items = new Dictionary<string, List<string>>();
        }

        public bool HasErrors
        {
            // Add always stores an error in a new entry, so any key present means at least one
            // error.
            get { return _items.Any(); }
        }

        /// <summary>
        /// A public delegate field. While it is null, changes happen without notification.
        /// </summary>
        public Action<string> ErrorsChanged;

        public List<string> this[string propertyName]
        {
            get
            {
                // Returns the live list, so edits to it bypass ErrorsChanged. An unknown name
                // gives null.
                return (_items.ContainsKey(propertyName)) ? _items[propertyName] : null;
            }
        }

        public void Add(string propertyName, string error)
        {
            if (!_items.ContainsKey(propertyName)) _items[propertyName] = new List<string>();
            // A duplicate error for the same property is ignored and raises no notification.
            if (!_items[propertyName].Contains(error))
            {
                _items[propertyName].Add(error);
                if (ErrorsChanged != null) ErrorsChanged(propertyName);
            }
        }

        public void Clear(string propertyName)
        {
            if (_items.ContainsKey(propertyName))
            {
                _items.Remove(propertyName);
                // The callback fires only when the property actually had errors.
                if (ErrorsChanged != null) ErrorsChanged(propertyName);
            }
        }

        public void Clear()
        {
            // Copies the entries first because Clear(string) removes from the dictionary while
            // looping. This raises one ErrorsChanged per cleared property.
            _items.ToList().ForEach(i => Clear(i.Key));
        }

        public IEnumerator<Tuple<string, IEnumerable<string>>> GetEnumerator()
        {
            // The projection is lazy, and each tuple exposes the stored list itself.
            return _items.Select(i => new Tuple<string, IEnumerable<string>>(i.Key, i.Value)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private Dictionary<string, List<string>> _items;
    }
}
