/*
 * Keeps a list of target objects in step with one value: setting Value stores it and applies the
 * setter to every target while holding SyncRoot. A newly added target receives the current value
 * at once, which is default(TValue) until the first set. Duplicate targets are rejected, and
 * removal matches by reference.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    [System.Diagnostics.DebuggerDisplay("[{Label,nq}] {Count} member(s)  Type: {_typeName,nq}")]
    sealed class ValueSynchroniser<TDestination, TValue>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly List<TDestination> _targets;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _typeName;
        TValue _value;
        readonly Action<TDestination, TValue> _setter;

        public string Label { get; set; }

        public int Count { get { lock (SyncRoot) { return _targets.Count; } } }

        public bool IsEmpty { get { lock (SyncRoot) { return _targets.Count == 0; } } }

        public TValue Value
        {
            // The getter reads without taking the lock.
            get { return _value; }
            set
            {
                lock (SyncRoot)
                {
                    _value = value;
                    foreach (var entity in _targets)
                    {
                        _setter.Invoke(entity, value);
                    }
                }
            }
        }

        /// <summary>
        /// Public, so outside code can lock this same object around several calls.
        /// </summary>
        public object SyncRoot { get; }

        public ValueSynchroniser(Action<TDestination, TValue> setter)
        {
            _typeName = typeof(TDestination).Name;
            _setter = setter;
            _targets = new List<TDestination>();
            SyncRoot = new object();
        }

        public void Add(TDestination entity)
        {
            lock (SyncRoot)
            {
                // Contains uses the element type's default equality, while Remove matches by
                // reference.
                if (_targets.Contains(entity)) throw new InvalidOperationException("An entity can only be added once");

                _targets.Add(entity);
                // Pushes the current value right away, so the new target matches the ones already
                // registered.
                _setter.Invoke(entity, _value);
            }
        }

        public void Remove(TDestination entity)
        {
            lock (SyncRoot)
            {
                // First throws if the entity was never added.
                var target = _targets.First(i => ReferenceEquals(i,entity));
                _targets.Remove(target);
            }
        }
    }
}
