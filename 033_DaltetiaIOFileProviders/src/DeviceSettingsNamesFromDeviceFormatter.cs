/*
 * Produces the file name and archive display name for a device's settings. Each method begins with
 * the layout device name run through the shared name converter. FileNameFrom falls back to OEM or
 * firmware details, adds the settings suffix and strips illegal path characters. ArchiveNameFrom
 * concatenates the name, OEM model name and archive suffix as is. Importers select this part by
 * its Export contract name.
 */
using System.ComponentModel.Composition;

namespace Daltetia.IO.File.Providers
{
    [Export("device.settings.names.provider",
        typeof(IDeviceFileNameFormatter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceSettingsNamesFromDeviceFormatter : IDeviceFileNameFormatter
    {
        private readonly IDevNameToValidStringConverter _devNamConverters;
        private readonly IRemoveIllegalCharsFromFilePathProvider _illegals;

        [ImportingConstructor]
        public DeviceSettingsNamesFromDeviceFormatter(
            [Import(
                RequiredCreationPolicy = CreationPolicy.Shared)]
            IDevNameToValidStringConverter devNamConverters,
            [Import(
                RequiredCreationPolicy = CreationPolicy.Shared)]
            IRemoveIllegalCharsFromFilePathProvider illegals)
        {
            _devNamConverters = devNamConverters;
            _illegals = illegals;
        }

        public string FileNameFrom(IDevice device)
        {
            string name = _devNamConverters.Parse(device.Layout.DeviceName);
            // A blank converted name falls back to OemModelName, and a blank OEM name falls back
            // to the unresolved prefix and firmware version. Example: firmware 3 gives the prefix
            // followed by " 3".
            if (string.IsNullOrWhiteSpace(name))
            {
                string oem = device.DeviceInfo.OemModelName;
                name = string.IsNullOrWhiteSpace(oem)
                           ? string.Format(
                               "{0} {1}",
                               Properties.Resources
                                         .UnresolvedDeviceSettingsFilenamePrefix,
                               device.DeviceInfo.FirmwareVersion)
                           : oem;
            }

            // Illegal characters are removed after the suffix is joined, so the whole file name is
            // cleaned in one pass.
            string newName = _illegals
                             .Parse(
                                 name
                                 + Properties.Resources
                                             .DeviceSettingsFilenameSuffix);
            return newName;
        }

        public string ArchiveNameFrom(IDevice device)
        {
            // Here the converted name is used even when blank, giving a leading " / ", and a null
            // OemModelName adds nothing between the separators.
            return _devNamConverters
                   .Parse(device.Layout
                                .DeviceName)
                   + " / "
                   + device.DeviceInfo.OemModelName
                   + " "
                   + Properties.Resources
                               .DeviceSettingFileArchiveNameSuffix;
        }
    }
}
