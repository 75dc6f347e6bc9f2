/*
 * Contract converting in both directions between preset formats. One method builds a library
 * preset from program data bytes, a device, a position, a name and component name indices. The
 * other serializes a drive module to device preset bytes.
 */
namespace Daltetia.Host.Infrastructure;

using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.ModuleConfig;

public interface IDevicePresetFactory
{
    IDriveModuleLibraryPreset CreateDaltetiaPreset(byte[] progDataValue, IDevice device, int position, string presetName, IEnumerable<PresetComponentNameIndex> componentNameIndices);
    byte[] CreateDevicePreset(DriveModule driveModule, DevicePresetParseMetadata presetMetadata, IDeviceInfo deviceInfo);
}
