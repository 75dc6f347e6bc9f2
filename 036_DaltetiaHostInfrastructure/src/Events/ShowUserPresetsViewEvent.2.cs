using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Event Occurs when application requires the User Presets view.
    /// </summary>
    public sealed class ShowUserPresetsViewEvent : PubSubEvent
    {
    }
}
