using System;
using Daltetia.Branding;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// Identity of the device an archive was written from, kept in the archive's SourceDeviceInfo
    /// collection (the first record has Id 1). Connection is set only for a physical device.
    /// </summary>
    [Serializable]
    public sealed class SourceDeviceInfoLiteDb
    {
        public int Id { get; set; }

        public int ModelNo { get; set; }

        public int InterfaceNo { get; set; }

        public int FirmwareVersion { get; set; }

        public DeviceArchitecture Architecture { get; set; }

        public bool IsDanteInstalled { get; set; }

        public string OemBrandId { get; set; }

        public PhysicalDeviceConnectionInfo Connection { get; set; }
    }
}
