/*
 * Derives both a file name and an archive name from a device.
 */
namespace Daltetia.IO
{
    public interface IDeviceFileNameFormatter
    {
        string FileNameFrom(IDevice device);
        string ArchiveNameFrom(IDevice device);
    }
}
