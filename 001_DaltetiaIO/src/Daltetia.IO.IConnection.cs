/*
 * A device connection that exposes device info and raises events on connect and disconnect.
 */
using System;

namespace Daltetia.IO {
    public interface IConnection {
        IDeviceInfo DeviceInfo { get; }
        event EventHandler DeviceConnected;
        event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
    }
}
