namespace Daltetia.IO
{
    /// <summary>
    /// Provides a mechanism to parse an archive file for ascertaining whether
    /// the data inside is compatible with a device
    /// </summary>
    public interface IRestoreDeviceStateCompatibilityProvider
    {
        /// <summary>
        /// Parses the given archive for policy compatibility
        /// </summary>
        /// <param name="sourceFile">the archive file to be parsed</param>
        /// <param name="destinationDevice">the device to be verified</param>
        /// <returns>the compatibility result</returns>
        IRestoreDeviceStateCompatibilityPolicyResult Parse(
            IArchiveProvider sourceFile,
            IDevice destinationDevice);
    }
}
