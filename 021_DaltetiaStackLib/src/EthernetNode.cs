using System;
using System.Net;

namespace Daltetia.StackLib
{
    /// <summary>
    /// One device as its multicast "I am here" reply describes it (cEthernetDeviceDiscover.OnRxBytes);
    /// LastResponse is when the reply was taken into the node table.
    /// </summary>
    public sealed class EthernetNode
    {
        public string LocalHostName { get; set; }
        public IPAddress NicIpAddress { get; set; }
        public uint NodeHandle { get; set; }
        public IPAddress NodeIpAddress { get; set; }
        public string NodeName { get; set; }
        public string Port { get; set; }
        public DateTime LastResponse { get; set; }

        public string DeviceName { get; set; }
        public string ModelName { get; set; }
        public short ModelNumber { get; set; }
        public short FirmwareVersion { get; set; }
        public short GarsanixProtocolType { get; set; }
        public short NumInputs { get; set; }
        public short NumOutputs { get; set; }
        public short NumDevicePresets { get; set; }
        public short NumModulePresets { get; set; }
        public short InterfaceVersion { get; set; }
        public short LindexType { get; set; }
    }
}
