/*
 * Immutable event data holding one integer device handle, which the constructor sets once and
 * handlers can only read.
 */
using System;

namespace Daltetia.PodConst
{
    using System.Diagnostics.CodeAnalysis;

    public sealed class DisconnectDeviceEventArgs : EventArgs
    {
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public int DeviceHandle { get; }

        public DisconnectDeviceEventArgs(int deviceHandle)
        {
            DeviceHandle = deviceHandle;
        }
    }
}
