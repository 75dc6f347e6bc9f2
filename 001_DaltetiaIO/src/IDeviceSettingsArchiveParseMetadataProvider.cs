/*
 * Looks up settings archive parse metadata by model and interface number.
 */
namespace Daltetia.IO
{
    public interface IDeviceSettingsArchiveParseMetadataProvider
    {
        DeviceSettingArchiveParseMetadata Fetch(int modelNumber, int interfaceNumber);
    }
}
