namespace Daltetia.Host.Infrastructure.Events;

using Daltetia.IO;
using Prism.Events;

/// <summary>
/// Emitted when a <see cref="IDeviceSupervisorProvider"/> encounters missing services.
/// </summary>
public sealed class DeviceDiscoveryServiceMissingWarningEvent : PubSubEvent<WarningEventInfo>
{
}
