namespace Daltetia.Host.Infrastructure.Providers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Defines the <see cref="NotifyPropertyChangedObserver{TDestination, TValue}" />.
    /// </summary>
    [DebuggerDisplay("[{Label,nq}] {Count} member(s)  Type: {_typeName,nq}")]
    internal sealed class NotifyPropertyChangedObserver<TDestination,TValue> : IDisposable
    {
        #region Fields
        /// <summary>
        /// Defines the _altered.
        /// </summary>
        private Action<TDestination> _altered;

        /// <summary>
        /// Defines the _targets.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<TDestination, string> _targets;

        /// <summary>
        /// Defines the _typeName.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _typeName;
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyPropertyChangedObserver{TDestination, TValue}"/> class.
        /// </summary>
        /// <param name="altered">The altered<see cref="Action{TDestination}"/>.</param>
        public NotifyPropertyChangedObserver(Action<TDestination> altered)
        {
            // Kept only for the debugger display string on the class.
            _typeName = typeof(TDestination).Name;

            _targets = new Dictionary<TDestination, string>();
            // Count, Add and Remove lock on this object; callers can lock on it as well to group
            // several calls.
            this.SyncRoot = new object();
            if (altered == null)
            {
                // A null callback becomes a no-op, so PropertyChanged can invoke it without a null
                // check.
                _altered = x => { };
            }
            else
            {
                _altered = altered;
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the Label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets the Count.
        /// </summary>
        public int Count
        {
            get
            {
                lock (this.SyncRoot)
                {
                    return _targets.Count;
                }
            }
        }

        /// <summary>
        /// Gets the SyncRoot.
        /// </summary>
        public object SyncRoot { get; }
        #endregion

        #region Public methods
        /// <summary>
        /// The Add.
        /// </summary>
        /// <param name="item">The item<see cref="TDestination"/>.</param>
        /// <param name="propertyName">The propertyName<see cref="string"/>.</param>
        public void Add(TDestination item, string propertyName)
        {
            lock (this.SyncRoot)
            {
                // Each item must implement INotifyPropertyChanged, because the observer depends on
                // its PropertyChanged event.
                if (item == null) throw new ArgumentNullException(nameof(item));
                var notifier = item as INotifyPropertyChanged;
                if (notifier == null) throw new ArgumentException($"{nameof(INotifyPropertyChanged)} expected on {nameof(item)}", nameof(item));
                // Subscribes before adding the key, so a duplicate item makes the dictionary Add
                // throw after the handler is already attached.
                notifier.PropertyChanged += PropertyChanged;
                _targets.Add(item, propertyName);
            }
        }

        /// <summary>
        /// The Remove.
        /// </summary>
        /// <param name="entity">The entity<see cref="TDestination"/>.</param>
        public void Remove(TDestination entity)
        {
            lock (this.SyncRoot)
            {
                // Removing an item that is not watched does nothing, and the cast is only reached
                // for items that passed Add.
                if (_targets.ContainsKey(entity))
                {
                    _targets.Remove(entity);
                    ((INotifyPropertyChanged)entity).PropertyChanged -= PropertyChanged;
                }
            }
        }
        #endregion

        #region Privates methods
        /// <summary>
        /// The PropertyChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/>.</param>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles the event without taking SyncRoot; only senders still in the dictionary with
            // a matching property name reach the callback.
            var owner = (TDestination)sender;
            string lookup;
            if (_targets.TryGetValue(owner, out lookup))
            {
                // Exact, case-sensitive match. An event raised with a null or empty name for "all
                // properties" does not fire the callback.
                if (e.PropertyName == lookup)
                {
                    _altered.Invoke(owner);
                }
            }
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The Dispose.
        /// </summary>
        /// <param name="disposing">The disposing<see cref="bool"/>.</param>
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribes from every watched item but leaves the dictionary filled, so
                    // Count stays the same after disposal.
                    foreach (var entity in _targets.Select(i => (INotifyPropertyChanged)i.Key))
                    {
                        entity.PropertyChanged -= this.PropertyChanged;
                    }
                }

                // Set whether or not disposing is true, so a second Dispose call does nothing.
                disposedValue = true;
            }
        }

        /// <summary>
        /// The Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
