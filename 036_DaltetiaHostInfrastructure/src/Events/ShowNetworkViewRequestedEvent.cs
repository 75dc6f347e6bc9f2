/*
 * Prism event with no payload; only the notification reaches subscribers.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public class ShowNetworkViewRequestedEvent : PubSubEvent
    {
    }
}
