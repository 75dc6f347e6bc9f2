/*
 * Holds the identity and capability values reported for a virtual device. Internal setters let
 * only this assembly fill them, while rack position and location can be written publicly.
 */
using Daltetia.Branding;

namespace Daltetia.IO.Virtual.Providers
{
    class VirtualDeviceDeviceInfo : IDeviceInfo
    {
        public DeviceArchitecture Architecture { get; internal set; }
        public uint DeviceHandle { get; internal set; }
        public string DeviceName { get; internal set; }
        public int FirmwareVersion { get; internal set; }
        public int InputChannelCount { get; internal set; }
        public int InterfaceNo { get; internal set; }
        /// <summary>
        /// This property has no setter or initialiser, so it is always 0, unlike the settable
        /// InterfaceNo.
        /// </summary>
        public int ReportedInterfaceNo { get; }
        public bool IsAuthenticated { get; internal set; }
        public bool IsDanteInstalled { get; internal set; }
        public int ModelNo { get; internal set; }
        public string OemBrandId { get; internal set; }
        public string OemBrandName { get; internal set; }
        public string OemModelName { get; internal set; }
        public int OutputChannelCount { get; internal set; }
        public string RackPosition { get; set; }
        public string RackLocation { get; set; }
    }
}
