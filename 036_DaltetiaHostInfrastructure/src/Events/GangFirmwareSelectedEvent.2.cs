using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Occurs when the user has selected a Gang Firmware from the user clicking on the icon.
    /// </summary>
    public sealed class GangFirmwareSelectedEvent : PubSubEvent
    {
    }

}
