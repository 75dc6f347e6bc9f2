/*
 * Event data naming the device that needs a firmware update; the device is set only at
 * construction.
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
