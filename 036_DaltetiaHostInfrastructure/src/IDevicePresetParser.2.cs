/*
 * Contract that parses a preset blob into data, serializes a drive module back to a blob, and
 * reads a way count.
 */
namespace Daltetia.Host.Infrastructure;

using Daltetia.IO;
using Daltetia.ModuleConfig;

public interface IDevicePresetParser
{
    DevicePresetData Parse(byte[] blob);
    byte[] Parse(DriveModule devicePreset, DevicePresetParseMetadata presetMetadata, IDeviceInfo device);
    int GetWays(byte[] blob);
}
