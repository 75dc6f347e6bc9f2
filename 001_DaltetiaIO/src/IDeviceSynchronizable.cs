/*
 * Device synchronisation contract: Synchronize runs as a task, while the timeout and running
 * flags, the integer progress and the Started, ProgressChanged, Timeout and Completed events
 * expose its state.
 */
using System;
using System.Threading.Tasks;

namespace Daltetia.IO
{
    public interface IDeviceSynchronizable
    {
        bool IsTimedout { get; }

        bool IsSynchronizing { get; }

        int Progress { get; }

        event EventHandler<EventArgs> Started;

        event EventHandler<SyncProgressChangedEventArgs> ProgressChanged;

        event EventHandler<EventArgs> Timeout;

        event EventHandler<EventArgs> Completed;

        Task Synchronize();
    }
}
