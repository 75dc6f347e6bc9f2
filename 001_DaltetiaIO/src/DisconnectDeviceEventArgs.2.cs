/*
 * Event data naming, by signed integer handle, the device to disconnect.
 */
using System;

namespace Daltetia.IO
{
    public sealed class DisconnectDeviceEventArgs : EventArgs
    {
        public int DeviceHandle { get; }

        /// <summary>
        /// The handle is fixed here and has no setter.
        /// </summary>
        public DisconnectDeviceEventArgs(int deviceHandle)
        {
            DeviceHandle = deviceHandle;
        }
    }
}
