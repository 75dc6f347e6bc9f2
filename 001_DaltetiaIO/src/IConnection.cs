using Daltetia.Data;
using Daltetia.Branding;
using System;

namespace Daltetia.IO
{
    /// <summary>
    /// A live link to a device. DeviceConnected uses plain EventHandler, while DeviceDisconnected
    /// carries a reason and a handle.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// Describes the device at the far end of this connection.
        /// </summary>
        IDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// Provides a mechanism for signaling a physical device has connection state changed to connected
        /// state.
        /// </summary>
        event EventHandler DeviceConnected;

        /// <summary>
        /// Generates an event informing clients the device is disconnected.
        /// </summary>
        event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
    }
}
