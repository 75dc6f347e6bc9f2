/*
 * Unsealed Prism pub/sub event with no payload; subscribers get only the signal.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public class ApplicationClosingEvent : PubSubEvent
    {
    }
}
