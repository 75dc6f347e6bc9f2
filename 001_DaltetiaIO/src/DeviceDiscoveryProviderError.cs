namespace Daltetia.IO
{
    /// <summary>
    /// Enumerates the possible error codes when a connection cannot be requested for the device
    /// </summary>
    public enum DeviceDiscoveryProviderError
    {
        /// <summary>
        /// There are no device discovery services available.
        /// </summary>
        ProvidersAbsent,

        /// <summary>
        /// The requested device discovery service is not available.
        /// </summary>
        ProviderNotFound
    }
}
