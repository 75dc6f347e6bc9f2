using System;

namespace Daltetia.Dbug
{
    /// <summary>
    /// Plain copy of a device's identity for diagnostic reports (filled by
    /// DeviceInfoToDebugDeviceInfoConverter, serialised into the sync timeout report).
    /// </summary>
    [Serializable]
    public sealed class DebugDeviceInfo
    {
        public string Architecture { get; set; }
        public uint DeviceHandle { get; set; }
        public string DeviceName { get; set; }
        public int FirmwareVersion { get; set; }
        public int InputChannelCount { get; set; }
        public int InterfaceNo { get; set; }
        public bool IsAuthenticated { get; set; }
        public bool IsDanteInstalled { get; set; }
        public int ModelNo { get; set; }
        public string OemBrandId { get; set; }
        public string OemBrandName { get; set; }
        public string OemModelName { get; set; }
        public int OutputChannelCount { get; set; }
    }
}
