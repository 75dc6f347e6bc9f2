/*
 * Payload-free Prism pub/sub event; subscribers receive only the notification.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public class AddNewGroupRequestEvent : PubSubEvent
    {
    }
}
