/*
 * Looks up preset parse metadata by model and interface number.
 */
namespace Daltetia.IO
{
    public interface IDevicePresetParseMetadataProvider
    {
        DevicePresetParseMetadata Fetch(int modelNumber, int interfaceNumber);
    }
}
