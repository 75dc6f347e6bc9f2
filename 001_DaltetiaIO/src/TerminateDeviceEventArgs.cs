/*
 * Event data naming the device to terminate, set only at construction.
 */
using System;

namespace Daltetia.IO
{
    public sealed class TerminateDeviceEventArgs : EventArgs
    {
        public IDevice Device { get; }

        public TerminateDeviceEventArgs(IDevice device)
        {
            Device = device;
        }
    }
}
