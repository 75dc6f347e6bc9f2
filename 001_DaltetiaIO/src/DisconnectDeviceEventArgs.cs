/*
 * Event data carrying a device handle as an int, whereas DeviceDisconnectedEventArgs uses a uint.
 */
using System;

namespace Daltetia.IO
{
    public sealed class DisconnectDeviceEventArgs : EventArgs
    {
        public int DeviceHandle { get; }

        public DisconnectDeviceEventArgs(int deviceHandle)
        {
            DeviceHandle = deviceHandle;
        }
    }
}
