using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Used to indicate that the session is currently saving and that no major actions can occur.
    /// </summary>
    public class SessionSavingEvent : PubSubEvent
    {
    }
}
