namespace Daltetia.IO
{
    /// <summary>
    /// Provides a mechanism to write the current state of a device into a new
    /// device settings archive.
    /// </summary>
    public interface IDeviceArchiveStateWriterProvider
    {
        /// <summary>
        /// The caller keeps ownership of destinationFile and closes it.
        /// </summary>
        void Save(IDevice sourceDevice, IArchiveProvider destinationFile);
    }    
}
