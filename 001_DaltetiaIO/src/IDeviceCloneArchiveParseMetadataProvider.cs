/*
 * Looks up clone archive parse metadata by model and interface number.
 */
namespace Daltetia.IO
{
    public interface IDeviceCloneArchiveParseMetadataProvider
    {
        DeviceCloneArchiveParseMetadata Fetch(int modelNumber, int interfaceNumber);
    }
}
