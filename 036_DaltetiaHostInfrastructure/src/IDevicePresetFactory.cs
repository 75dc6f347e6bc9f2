/*
 * Contract for building presets in two directions: a library preset from raw program bytes for a
 * device position, and device-native bytes from a drive module plus parse metadata.
 */
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.ModuleConfig;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
	/// <summary>
	/// Provides methods for generating Device Presets.
	/// </summary>
	public interface IDevicePresetFactory
	{
        IDriveModuleLibraryPreset CreateDaltetiaPreset(byte[] progDataValue, IDevice device, int position, string presetName, IEnumerable<PresetComponentNameIndex> componentNameIndices);
		byte[] CreateDevicePreset(DriveModule driveModule, DevicePresetParseMetadata presetMetadata, IDeviceInfo deviceInfo);
    }
}
