namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event bus token for when no devices are selected.
/// </summary>
public class NoDevicesSelectedEvent : PubSubEvent
{
}
