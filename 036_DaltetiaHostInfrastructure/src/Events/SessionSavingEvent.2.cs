namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Indicates that a session file is to be saved.
/// </summary>
public class SessionSavingEvent : PubSubEvent
{
}
