/*
 * Fetches the current state of a fixed list of entities from an endpoint and reports progress,
 * completion or timeout. Start hands the entities to a new auditor as object and method number
 * pairs. It also passes a callback that asks the endpoint for each entity's state. The auditor's
 * events are relayed through this class's own events. Dispose unhooks and disposes the auditor
 * and, when the endpoint is a periodic filter, detaches that filter too.
 */
using Prism.Events;
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Provides methods to synchronize Daltetia.Data.EntityBase instances with an IGarsanixEndpoint.
    /// </summary>
    internal sealed class EntitySynchroniser : IEntitySynchroniser, IDisposable
    {
        public event EventHandler<SynchronizationCompletedEventArgs> Completed;
        public event EventHandler<EventArgs> TimedOut;
        public event EventHandler<EventArgs> Started;

        private TimeSpan _timeout;
        private SynchronisationAuditorProviderWithLocks _sap;
        private bool _isDisposed;

        private readonly IGarsanixEndpoint _endpoint;
        private readonly IEventAggregator _eventAggregator;
        public event EventHandler<EventArgs> ProgressChanged;

        public bool IsTimedout { get; internal set; }

        public bool IsSynchronizing { get; internal set; }

        public int Progress
        {
            get
            {
                // Example: 8 entities with 2 pending give (6 × 100) / 8 = 75. A null
                // UnsynchronisedEntities counts as nothing pending, and an empty Entities gives 0
                // instead of dividing by zero.
                var total = Entities?.Count() ?? 0;
                var pending = UnsynchronisedEntities?.Count() ?? 0;
                if (total == 0) return 0;
                return ((total - pending) * 100) / total;
            }
        }

        public IEnumerable<EntityBase> Entities { get; internal set; }

        public IEnumerable<EntityBase> UnsynchronisedEntities { get; internal set; }

        public EntitySynchroniser(IEnumerable<EntityBase> items, TimeSpan timeout, IGarsanixEndpoint endpoint, IEventAggregator eventAggregator = null)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            // The items are copied, so later changes to the caller's sequence don't alter what is
            // synchronised.
            var o=new List<EntityBase>(items);
            if (o.Count==0) throw new ArgumentException(
                "Entity list must not be empty — there is nothing to synchronise.",
                nameof(items));
            Entities = o;
            _timeout = timeout;
            _eventAggregator = eventAggregator;
        }

        public void Start()
        {
            // The auditor is created here rather than in the constructor, so none of its events
            // fire before Start.
            _sap = new SynchronisationAuditorProviderWithLocks(_eventAggregator);
            _sap.ProgressChanged += ProgressChangedMethod;
            _sap.Synchronized += CompletedMethod;
            _sap.TimedOut += TimedOutMethod;
            // Each entity is tracked by its object and method numbers only.
            var trackingItems = Entities.Select(entityBase => new SyncTrackingItem(entityBase.ObjectNumber, entityBase.MethodNumber)).ToList();
            // The fetch callback is handed to the auditor, which decides when it runs; it requests
            // state for all entities in the order of Entities.
            _sap.Start(_endpoint, trackingItems, _timeout,
                () =>
                {
                    foreach (EntityBase entityBase in Entities)
                    {
                        _endpoint.FetchState(entityBase.ObjectNumber, entityBase.MethodNumber, entityBase.MethodDataType,
                            entityBase.LayerNumber);
                    }
                });
        }

        /// <summary>
        /// Handles underlying SynchronisationAuditorProviderWithLocks's TimedOut event.
        /// </summary>
        void TimedOutMethod(object sender, TimeOutEventArgs e)
        {
            TimedOut?.Invoke(sender, e);
        }

        void CompletedMethod(object sender, SynchronizedEventArgs e)
        {
            // Completed is raised only when the auditor reports exactly as many received items as
            // there are entities; other Synchronized reports are dropped.
            if (e.ReceivedCount == Entities.Count())
            {
                SynchronizationCompletedEventArgs args = new SynchronizationCompletedEventArgs { Items = Entities };
                Completed?.Invoke(sender, args);
            }
        }

        void ProgressChangedMethod(object sender, SyncProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(sender, e);
        }

        #region IDisposable
        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Covers the case where Dispose is called before Start.
                    if (_sap!=null)
                    {
                        _sap.ProgressChanged -= ProgressChangedMethod;
                        _sap.Synchronized -= CompletedMethod;
                        _sap.TimedOut -= TimedOutMethod;
                        _sap.Dispose();
                    }
                    (_endpoint as GarsanixEndpointPeriodicFilter)?.Dispose();
                }
                _isDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
