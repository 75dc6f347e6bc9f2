using Daltetia.ModuleConfig;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
	/// <summary>
	/// Provides methods for parsing Device Presets.
	/// </summary>
	public interface IDevicePresetParser
	{
		/// <summary>
		/// Parses the specified Device Preset data.
		/// </summary>
		/// <param name="blob">The Device Preset data.</param>
		/// <returns>The <see cref="DevicePresetData"/> instance.</returns>
		DevicePresetData Parse(byte[] blob);
		/// <summary>
		/// Returns a Device Preset in a format native to the device.
		/// </summary>
		/// <param name="devicePreset">The Device Preset.</param>
		/// <param name="device">The device.</param>
		/// <returns>The device-specific Device Preset.</returns>
		byte[] Parse(DriveModule devicePreset, DevicePresetParseMetadata presetMetadata, IDeviceInfo device);
		/// <summary>
		/// Returns the number of input ways for the specified Device Preset.
		/// </summary>
		/// <param name="blob">The Device Preset.</param>
		/// <returns>The number of input ways.</returns>
		int GetWays(byte[] blob);
	}
}
