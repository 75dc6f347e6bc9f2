/*
 * Saves a source device's state into a destination archive provider.
 */
namespace Daltetia.IO
{
    public interface IDeviceArchiveStateWriterProvider
    {
        void Save(IDevice sourceDevice, IArchiveProvider destinationFile);
    }
}
