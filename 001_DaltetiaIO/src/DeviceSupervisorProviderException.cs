using System;
using Daltetia.IO.Properties;

namespace Daltetia.IO
{
    /// <summary>
    /// An exception which can arise while trying to discover devices
    /// </summary>
    public sealed class DeviceSupervisorProviderException  : Exception
    {
        /// <summary>
        /// No constructor sets Error, so it reads ProvidersAbsent (value 0) until assigned.
        /// </summary>
        public DeviceDiscoveryProviderError Error { get; set; }
    }
}
