/*
 * Plain mutable record for one firmware file: an outcome flag and message beside its metadata,
 * with no logic of its own.
 */
using Daltetia.Branding;

namespace Daltetia.Firmware.Update
{
    public class FirmwareFile
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string FileLocation { get; set; }
        /// <summary>
        /// Kept apart from CalculatedCrc; comparing the two is left to callers.
        /// </summary>
        public ushort FileCheckSum { get; set; }
        public ushort CalculatedCrc { get; set; }
        public ushort FirmwareModel { get; set; }
        public ushort ImageCount { get; set; }
        public ushort MainFirmwareVersion { get; set; }
        public string FileName { get; set; }
        public string FileCreatedDate { get; set; }
        public DeviceArchitecture DeviceArchitecture { get; set; }
    }
}
