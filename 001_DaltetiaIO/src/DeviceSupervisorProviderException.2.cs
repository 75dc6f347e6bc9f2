using System;

namespace Daltetia.IO
{
    /// <summary>
    /// Class for describing exceptions thrown by device discovery services.
    /// </summary>
    public sealed class DeviceSupervisorProviderException : Exception
    {
        /// <summary>
        /// Error code
        /// </summary>
        public DeviceDiscoveryProviderError Error { get; set; }
    }
}
