/*
 * Event data carrying a newly found device, set only at construction.
 */
using System;

namespace Daltetia.IO
{
    public sealed class NewDeviceFoundEventArgs : EventArgs
    {
        public IDevice Device { get; }

        public NewDeviceFoundEventArgs(IDevice device)
        {
            Device = device;
        }
    }
}
