namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Use to broadcast the progress of a device preset load process.
/// </summary>
public sealed class DevicePresetLoadingEvent : PubSubEvent<bool>
{
}
