/*
 * Contract for a synchroniser of EntityBase items: callers call Start, then follow Started,
 * ProgressChanged, TimedOut and Completed events.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IEntitySyncroniser
    {
        event EventHandler<SynchronizationCompletedEventArgs> Completed;
        event EventHandler<EventArgs> TimedOut;
        event EventHandler<EventArgs> Started;
        event EventHandler<EventArgs> ProgressChanged;
        /// <summary>
        /// State flags that callers can poll instead of subscribing to the events.
        /// </summary>
        bool IsTimedout { get; }
        bool IsSynchronizing { get; }
        int Progress { get; }
        
        IEnumerable<EntityBase> Entities { get; }
        /// <summary>
        /// A separate entity view from Entities, exposed for callers to inspect.
        /// </summary>
        IEnumerable<EntityBase> UnsynchronisedEntities { get; }
        void Start();
    }
}
