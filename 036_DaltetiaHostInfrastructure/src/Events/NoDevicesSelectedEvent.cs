/*
 * Prism event with no payload; subscribers receive just the notification.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public class NoDevicesSelectedEvent : PubSubEvent
    {
    }
}
