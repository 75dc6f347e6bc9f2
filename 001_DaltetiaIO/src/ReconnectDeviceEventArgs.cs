/*
 * Event data carrying the integer handle of the device to reconnect, set once in the constructor.
 */
using System;

namespace Daltetia.IO
{
    public sealed class ReconnectDeviceEventArgs : EventArgs
    {
        public int DeviceHandle { get; }
        
        public ReconnectDeviceEventArgs(int deviceHandle)
        {
            DeviceHandle = deviceHandle;
        }
    }
}
