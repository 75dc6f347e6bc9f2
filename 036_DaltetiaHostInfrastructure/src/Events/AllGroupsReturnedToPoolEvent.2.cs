namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Emitted when the Session has new Group data.
/// </summary>
public sealed class AllGroupsReturnedToPoolEvent : PubSubEvent
{
}
