/*
 * Error codes carried in DeviceSupervisorProviderException.Error; ProvidersAbsent is zero, so it
 * is the default.
 */
using Daltetia.IO.Properties;

namespace Daltetia.IO
{
public enum DeviceDiscoveryProviderError
{
    ProvidersAbsent,
    ProviderNotFound,
}
}
