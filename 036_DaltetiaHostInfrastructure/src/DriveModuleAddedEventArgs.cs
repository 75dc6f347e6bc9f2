/*
 * Event data pairing a drive module with the added output DSP channel; only this assembly sets the
 * channel.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public sealed class DriveModuleAddedEventArgs : EventArgs
    {
        public DriveModule Module { get; set; }
        public Data.IOutputDspModel AddedChannel { get; internal set; }
    }
}
