/*
 * Serializable holder for a device's handle, MAC and IP addresses, and port.
 */
using System;

namespace Daltetia.Cataloguing.Providers
{
    [Serializable]
    public class SessionPhysicalDeviceConnectionInfo
    {
        public uint DeviceHandle { get; set; }
        public string MacAddress { get; set; }
        public ushort Port { get; set; }
        public string IPAddress { get; set; }
    }
}
