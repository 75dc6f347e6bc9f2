/*
 * Looks up factory-settings archive parse metadata by model number and interface number.
 */
namespace Daltetia.IO
{
    public interface IDeviceFactorySettingsArchiveParseMetadataProvider
    {
        DeviceFactorySettingArchiveParseMetadata Fetch(int modelNumber,int interfaceNumber);
    }
}
