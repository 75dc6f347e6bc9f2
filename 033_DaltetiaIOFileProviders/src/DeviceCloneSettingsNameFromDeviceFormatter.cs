/*
 * Builds file and archive names for a device's saved settings, exported under a contract name as a
 * shared IDeviceFileNameFormatter.
 */
using System.ComponentModel.Composition;
using Daltetia.IO.File.Providers.Properties;

namespace Daltetia.IO.File.Providers
{
	[Export("device.clone.settings.names.provider", typeof(IDeviceFileNameFormatter))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceCloneSettingsNameFromDeviceFormatter : IDeviceFileNameFormatter
	{
		private readonly IDevNameToValidStringConverter _devNamConverters;

		private readonly IRemoveIllegalCharsFromFilePathProvider _illegals;

		[ImportingConstructor]
		public DeviceCloneSettingsNameFromDeviceFormatter(
			[Import(RequiredCreationPolicy = CreationPolicy.Shared)] IDevNameToValidStringConverter devNamConverters,
			[Import(RequiredCreationPolicy = CreationPolicy.Shared)] IRemoveIllegalCharsFromFilePathProvider illegals
		)
		{
			_illegals = illegals;

			_devNamConverters = devNamConverters;
		}

		public string FileNameFrom(IDevice device)
		{
			// The name falls back in order: the converted layout device name, then the OEM model
			// name, then the unresolved prefix plus the firmware version.
			var name = _devNamConverters.Parse(device.Layout.DeviceName);

			if (string.IsNullOrWhiteSpace(name))
			{
				string oem = device.DeviceInfo.OemModelName;

				name = string.IsNullOrWhiteSpace(oem)
					? $"{Resources.UnresolvedDeviceSettingsFilenamePrefix} {device.DeviceInfo.FirmwareVersion}"
					: oem;
			}

			// The suffix is appended before illegal characters are stripped, so the whole file
			// name is cleaned.
			return _illegals.Parse(name + Resources.DeviceSettingsFilenameSuffix);
		}

		public string ArchiveNameFrom(IDevice device)
		{
			// Unlike FileNameFrom, this applies no fallback and no character cleaning, so a blank
			// device name leaves the result starting with the separator.
			return _devNamConverters.Parse(device.Layout.DeviceName) + " / " + device.DeviceInfo.OemModelName + " " + Resources.DeviceSettingFileArchiveNameSuffix;
		}
	}
}
