using Daltetia.Branding;
using Daltetia.Cataloguing.Providers;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// The identity of the device a session device was captured from, with its rack place.
    /// </summary>
    public class SessionSourceDeviceInfo
    {
        public int Id { get; set; }
        public int FirmwareVersion { get; set; }
        public DeviceArchitecture Architecture { get; set; }
        public bool IsDanteInstalled { get; set; }
        public string OemBrandId { get; set; }
        public string OemBrandName { get; set; }
        public string OemModelName { get; set; }
        public int ModelNo { get; set; }
        public int InterfaceNo { get; set; }
        public int ReportedInterfaceNo { get; set; }
        public uint DeviceHandle { get; set; }
        public string DeviceName { get; set; }
        public int InputChannelCount { get; set; }
        public int OutputChannelCount { get; set; }
        public bool IsAuthenticated { get; set; }
        public string RackLocation { get; set; }
        public string RackPosition { get; set; }

        /// <summary>
        /// Set for physical devices only.
        /// </summary>
        public SessionPhysicalDeviceConnectionInfo Connection { get; set; }
    }
}
