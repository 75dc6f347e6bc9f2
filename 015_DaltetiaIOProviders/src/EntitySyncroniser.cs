/*
 * Tracks the fetching of a batch of entities from a device. Start creates a lock-based auditor,
 * subscribes to its progress, synchronised and timeout events, and gives it one tracking item per
 * entity plus an action that requests each entity's state. The connection used for the whole batch
 * comes from the first entity's device. The auditor's events are passed on as this object's
 * events, and Completed fires only when every entity has been received. Dispose unhooks and
 * disposes the auditor, so Start must come first for there to be anything to release.
 */
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.IO.Providers
{
    internal sealed class EntitySyncroniser : IEntitySynchroniser, IDisposable
    {

        /// <summary>
        /// Passed unchanged to the auditor when Start runs.
        /// </summary>
        private TimeSpan _timeout;
        private SynchronisationAuditorProviderWithLocks _sap;
        private bool _isDisposed;

        public EntitySyncroniser(IEnumerable<EntityBase> items , TimeSpan timeout)
        {
            Entities = items;
            _timeout = timeout;
        }

        public event EventHandler<SynchronizationCompletedEventArgs> Completed;

        public event EventHandler<EventArgs> TimedOut;

        public event EventHandler<EventArgs> Started;

        public event EventHandler<EventArgs> ProgressChanged;

        public bool IsTimedout { get; internal set; }
        public bool IsSynchronizing { get; internal set; }

        /// <summary>
        /// Counts synchronised entities, so with 10 entities and 3 outstanding this gives 70. It
        /// gives 0 if UnsynchronisedEntities is null or Entities is empty.
        /// </summary>
        public int Progress => (UnsynchronisedEntities == null || !Entities.Any()) ? 0
            : (Entities.Count() - UnsynchronisedEntities.Count()) * 100 / Entities.Count();

        /// <summary>
        /// A plain IEnumerable, so each Count and each loop enumerates it again and sees its
        /// contents at that moment.
        /// </summary>
        public IEnumerable<EntityBase> Entities { get; internal set; }
        public IEnumerable<EntityBase> UnsynchronisedEntities { get; internal set; }

        public void Start()
        {
            _sap = new SynchronisationAuditorProviderWithLocks();
            _sap.ProgressChanged += ProgressChangedMethod;
            _sap.Synchronized += CompletedMethod;
            _sap.TimedOut += TimedOutMethod;

            //try to get the device from the first object in the collection 
            var connection = (IGarsanixEndpoint)((PhysicalGarsanixDevice)Entities.FirstOrDefault()?.Device)?.Connection;
            // An empty Entities, a null first entity, a null Device or a null Connection all end
            // here. A Device of another type fails earlier, at the cast, with
            // InvalidCastException.
            if(connection == null)
            {
                throw new NullReferenceException();
            }
            // Each tracking item pairs an entity's object and method numbers. ToList gives the
            // auditor a fixed list built at this moment.
            var trackingItems = Entities.Select(entityBase =>
               new SyncTrackingItem(entityBase.ObjectNumber, entityBase.MethodNumber)).ToList();
            //start
            _sap.Start(connection, trackingItems , _timeout, new Action(() =>
            {
                if(connection == null)
                {
                    throw new NullReferenceException();
                }

                foreach (var entityBase in Entities)
                {
                    // Each entity's state is requested with its object, method, data type and
                    // layer numbers. All requests go over the first entity's connection.
                    connection.FetchState(entityBase.ObjectNumber , entityBase.MethodNumber ,
                        entityBase.MethodDataType, entityBase.LayerNumber);
                }
            }));


        }

        /// <summary>
        /// Sender and arguments are passed on unchanged, so subscribers see the auditor as the
        /// sender.
        /// </summary>
        private void TimedOutMethod(object sender, TimeOutEventArgs e)
        {
            TimedOut?.Invoke(sender, e);
        }

        private void CompletedMethod(object sender, SynchronizedEventArgs e)
        {
            // With 10 entities, a report of 9 received raises nothing; only a count of exactly 10
            // raises Completed with the full Entities set.
            if (e.ReceivedCount == Entities.Count())
            {
                var args = new SynchronizationCompletedEventArgs()
                {
                    Items = Entities
                };
                Completed?.Invoke(sender, args);
            }
        }

        private void ProgressChangedMethod(object sender, SyncProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(sender,e);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Unhooking stops the auditor from calling back into a disposed object, and
                    // disposing it releases its timer. Both are skipped when Start was never called.
                    if (_sap != null)
                    {
                        _sap.ProgressChanged -= ProgressChangedMethod;
                        _sap.Synchronized -= CompletedMethod;
                        _sap.TimedOut -= TimedOutMethod;
                        _sap.Dispose();
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
