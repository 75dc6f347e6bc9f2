/*
 * Looks up preset parse metadata for a given model number and interface number.
 */
namespace Daltetia.IO
{
    public interface IDevicePresetParseMetadataProvider 
    {
        DevicePresetParseMetadata Fetch(int modelNumber,int interfaceNumber);
    }
}
