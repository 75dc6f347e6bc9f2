using Daltetia.StackLib;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Contians additional information about connection state and at the same time,
    /// this object defines a link between a physical network ethernet interface of the current machine
    /// with a network rj45/node of the device.
    /// 
    /// Note that this object is used internally within this library.
    /// </summary>
    public sealed class DeviceConnectionInfo
    {
        /// <summary>Gets or sets the interface number.</summary>
        public int InterfaceNumber { get; set; }

        /// <summary>Gets or sets a value that indicates whether this instance is connected.</summary>
        public bool IsConnected { get; set; }

        /// <summary>Gets or sets the net node.</summary>
        public cNetNode NetNode { get; set; }
    }
}
