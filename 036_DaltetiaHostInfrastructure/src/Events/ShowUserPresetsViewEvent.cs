/*
 * Sealed Prism event with no payload, acting purely as a notification.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class ShowUserPresetsViewEvent : PubSubEvent
    {
    }
}
