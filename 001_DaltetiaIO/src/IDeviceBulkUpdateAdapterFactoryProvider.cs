namespace Daltetia.IO
{
    /// <summary>
    /// includePresets is not described in the summary; it chooses whether presets are included in
    /// the update.
    /// </summary>
    public interface IDeviceBulkUpdateAdapterFactoryProvider
    {
        /// <summary>
        /// Creates an update adapter that bulk updates the destination device using the given archive. 
        /// </summary>
        /// <param name="archive">the archive file to read data from</param>
        /// <param name="destinationDevice">the device to bulk update</param>
        IDeviceBulkUpdateAdapter Create(IArchiveProvider archive, IDevice destinationDevice, bool includePresets);
    }
}
