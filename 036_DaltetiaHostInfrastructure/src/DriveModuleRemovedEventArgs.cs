/*
 * Event data pairing a drive module with the removed output DSP channel; both are set only within
 * this assembly.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public sealed class DriveModuleRemovedEventArgs : EventArgs
    {
        public DriveModule Module { get; internal set; }
        public Data.IOutputDspModel RemovedChannel { get; internal set; }
    }
}
