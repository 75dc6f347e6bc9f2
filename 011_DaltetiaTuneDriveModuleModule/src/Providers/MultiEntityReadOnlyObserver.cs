/*
 * Tracks a fixed set of entities and reports whether they all agree under a caller-supplied
 * comparer. Values are added with Add, then Start computes the initial ambiguity flag and
 * subscribes to each entity's PropertyChanged. Every later change compares the changed entity
 * against the whole list and raises either ValuesAmbigious or ValuesUnambigious with that entity.
 * Clear, also reached through Dispose, unsubscribes, empties the list and allows Add again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daltetia.Data;

using System.ComponentModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public class MultiEntityReadOnlyObserver<TValueEntity> : IDisposable where TValueEntity : EntityBase
    {
        /// <summary>
        /// Raised with no argument when a change leaves at least one value that the comparer
        /// reports as differing.
        /// </summary>
        public Action ValuesAmbigious = null;
        /// <summary>
        /// Receives the entity whose change left every value agreeing with it.
        /// </summary>
        public Action<TValueEntity> ValuesUnambigious = null;

        private List<TValueEntity> _values;
        /// <summary>
        /// Returns true when the two entities count as the same value.
        /// </summary>
        private Func<TValueEntity, TValueEntity, bool> _valueComparer;
        private object _padlock;
        private bool _areValuesAmbigious;
        private bool _isObserving;

        public MultiEntityReadOnlyObserver(Func<TValueEntity, TValueEntity, bool> valueComparer)
        {
            _values = new List<TValueEntity>();
            _valueComparer = valueComparer;
            _padlock = new object();
            _areValuesAmbigious = false;
        }

        public IEnumerable<TValueEntity> Values
        {
            get { return _values; }
        }

        public bool AreValuesAmbigious
        {
            get { return _areValuesAmbigious; }
        }

        public void Add(TValueEntity value)
        {
            // Adding is refused from Start until Clear, and Stop alone does not reset this flag.
            if (_isObserving) throw new InvalidOperationException();
            _values.Add(value);
        }

        public void Start()
        {
            lock (_padlock)
            {
                // First throws InvalidOperationException when nothing has been added. For values
                // A, B, C, only B and C are compared with A, so the flag is true if either differs
                // from A.
                var firstValue = _values.First(); // get the first value
                _areValuesAmbigious = _values.Skip(1).Any(i => !_valueComparer(firstValue, i)); // determine if the remaining values are ambigious with the first value                         
                _isObserving = true;
                _values.ForEach(i => i.PropertyChanged += Value_PropertyChanged); // wire up the PropertyChanged events of observables                
            }            
        }

        public void Stop()
        {
            lock (_padlock)
            {
                // Only unsubscribes; the list and the observing flag stay, so a later Start
                // recomputes the flag and subscribes again.
                _values.ForEach(i => i.PropertyChanged -= Value_PropertyChanged);
            }
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {            
            TValueEntity convertValue = (TValueEntity)sender;
            var isAmbigious = _values.Any(i => !_valueComparer(convertValue, i)); // determine if any values are ambigious with the value that raised the PropertyChanged event

            // The flag is overwritten on each change, so it reflects the most recent event.
            if (isAmbigious)
            {
                _areValuesAmbigious = true;
                if (ValuesAmbigious != null) ValuesAmbigious();
            }
            else
            {
                _areValuesAmbigious = false;
                if (ValuesUnambigious != null) ValuesUnambigious(convertValue);
            }
        }

        public void Clear()
        {
            lock (_padlock)
            {
                _areValuesAmbigious = false;
                _isObserving = false;
                // Unsubscribing before clearing stops the removed entities from calling back into
                // this observer.
                _values.ForEach(i => i.PropertyChanged -= Value_PropertyChanged);
                _values.Clear();
            } 
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
