using System;
using Daltetia.IO;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// The copying device as it travels on the clipboard: its OEM brand decides, with the copying
    /// user's hide level, which pasted values were concealed at the source.
    /// </summary>
    [Serializable]
    public sealed class SourceDeviceInfoTransferData
    {
        /// <summary>
        /// Needed by XmlSerializer.
        /// </summary>
        public SourceDeviceInfoTransferData()
        {
        }

        public SourceDeviceInfoTransferData(IDeviceInfo deviceInfo)
        {
            OemBrandId = deviceInfo.OemBrandId;
        }

        public string OemBrandId { get; set; }
    }
}
