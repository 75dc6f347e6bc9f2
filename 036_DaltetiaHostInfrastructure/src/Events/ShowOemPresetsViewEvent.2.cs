using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Event Occurs when application requires the OEM Presets view.
    /// </summary>
    public sealed class ShowOemPresetsViewEvent : PubSubEvent
    {

    }
}
