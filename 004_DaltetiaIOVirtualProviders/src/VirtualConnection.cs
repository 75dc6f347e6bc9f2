using System;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// The connection of a virtual device. There is no wire behind it: it is connected from the
    /// moment it is made and never drops, so its events are never raised.
    /// </summary>
    internal sealed class VirtualConnection : IConnection
    {
        public VirtualConnection(IDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        public IDeviceInfo DeviceInfo { get; }

#pragma warning disable CS0067 // a virtual connection neither connects later nor drops
        public event EventHandler DeviceConnected;

        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
#pragma warning restore CS0067
    }
}
