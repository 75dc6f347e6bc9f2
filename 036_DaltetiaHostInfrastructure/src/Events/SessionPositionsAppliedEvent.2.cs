namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Indicates the end of the device position setting from a session file.
/// </summary>
public class SessionPositionsAppliedEvent : PubSubEvent
{
}
