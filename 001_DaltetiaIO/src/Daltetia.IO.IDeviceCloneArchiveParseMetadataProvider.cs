/*
 * Looks up clone-archive parse metadata for a given model number and interface number.
 */
namespace Daltetia.IO
{
    public interface IDeviceCloneArchiveParseMetadataProvider 
    {
        DeviceCloneArchiveParseMetadata Fetch(int modelNumber,int interfaceNumber);
    }
}
