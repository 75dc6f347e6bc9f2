/*
 * Contract for a monitor run between Start and Stop that raises Changed on network state changes.
 */
using System;

namespace Daltetia.IO
{
    public interface INetworkStateMonitorService
    {
        event EventHandler Started;
        event EventHandler Stopped;
        void Start();
        void Stop();
        event EventHandler<NetworkStateChangedEventArgs> Changed;
    }
}
