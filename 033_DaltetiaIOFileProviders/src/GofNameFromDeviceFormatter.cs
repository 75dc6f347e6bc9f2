/*
 * Derives file and archive names for a device from its layout name through the name converter.
 * FileNameFrom falls back to the OEM model name, then to a resource prefix plus the firmware
 * version. It passes the name, with the GOF extension, through the illegal-character filter.
 * ArchiveNameFrom has neither the fallback nor the filtering.
 */
using Daltetia.Data;
using System.ComponentModel.Composition;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// The part is Shared and imports its two helpers as shared, so one instance serves every
    /// importer.
    /// </summary>
    [Export("gof.file.names.provider", typeof(IDeviceFileNameFormatter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GofNameFromDeviceFormatter : IDeviceFileNameFormatter
    {
        private IDevNameToValidStringConverter _devNamConverters;
        private IRemoveIllegalCharsFromFilePathProvider _illegals;

        [ImportingConstructor]
        public GofNameFromDeviceFormatter(
            [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
            IDevNameToValidStringConverter devNamConverters,

            [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
            IRemoveIllegalCharsFromFilePathProvider illegals)
        {
            _devNamConverters = devNamConverters;
            _illegals = illegals;
        }

        public string FileNameFrom(IDevice device)
        {
            string preResult = _devNamConverters.Parse(device.Layout.DeviceName);

            if (string.IsNullOrWhiteSpace(preResult))
            {
                var modelName = device.DeviceInfo.OemModelName;

                var baseName = string.IsNullOrWhiteSpace(modelName)
                    ? string.Format("{0} {1}", Properties.Resources.UnresolvedDeviceSettingsFilenamePrefix, device.DeviceInfo.FirmwareVersion)
                    : modelName;



                // The extension is appended before filtering, so it passes through the
                // illegal-character filter too.
                return _illegals.Parse(baseName + Properties.Resources.GofExt);
            }

            return _illegals.Parse(preResult + Properties.Resources.GofExt);
        }

        public string ArchiveNameFrom(IDevice device)
        {
            return _devNamConverters.Parse(device.Layout.DeviceName) + " / "
                + device.DeviceInfo.OemModelName + " "
                + Properties.Resources.DeviceCloneFileArchiveNameSuffix;
        }
    }
}
