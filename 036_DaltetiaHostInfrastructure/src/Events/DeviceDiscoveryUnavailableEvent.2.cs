namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Published when the device discovery service is missing.
/// </summary>
public sealed class DeviceDiscoveryUnavailableEvent : PubSubEvent<WarningEventInfo>
{
}
