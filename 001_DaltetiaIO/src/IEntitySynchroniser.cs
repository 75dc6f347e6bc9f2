/*
 * Entity synchronisation begun by Start: progress, running and timeout state are exposed as
 * properties and events, and Completed carries entities in its event data.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IEntitySynchroniser
    {
	    event EventHandler<SynchronizationCompletedEventArgs> Completed;

	    event EventHandler<EventArgs> TimedOut;

        event EventHandler<EventArgs> Started;

        event EventHandler<EventArgs> ProgressChanged;

        bool IsTimedout { get; }

        bool IsSynchronizing { get; }

        int Progress { get; }

        IEnumerable<EntityBase> Entities { get; }

        /// <summary>
        /// Lists the entities among Entities that are not synchronised, which can be read after a
        /// timeout.
        /// </summary>
        IEnumerable<EntityBase> UnsynchronisedEntities { get; }

        void Start();
    }
}
