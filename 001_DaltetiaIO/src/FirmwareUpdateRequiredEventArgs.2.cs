/*
 * Event data carrying the device reported as needing a firmware update; only the constructor sets
 * it.
 */
using System;

namespace Daltetia.IO
{
    public sealed class FirmwareUpdateRequiredEventArgs : EventArgs
    {
        public IDevice Device { get; private set; }

        public FirmwareUpdateRequiredEventArgs(IDevice device)
        {
            Device = device;
        }
    }
}
