using System;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// An output channel was routed to a module that was already active.
    /// </summary>
    public sealed class DriveModuleChannelAddedEventArgs : EventArgs
    {
        public DriveModule Module { get; internal set; }
        public IOutputDspModel AddedChannel { get; internal set; }
    }

    /// <summary>
    /// An output channel was routed away from a module that stays active.
    /// </summary>
    public sealed class DriveModuleChannelRemovedEventArgs : EventArgs
    {
        public DriveModule Module { get; internal set; }
        public IOutputDspModel RemovedChannel { get; internal set; }
    }
}
