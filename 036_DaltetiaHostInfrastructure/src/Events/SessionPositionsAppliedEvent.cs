/*
 * Prism event without a payload, published purely as a notification.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public class SessionPositionsAppliedEvent : PubSubEvent
    {
    }
}
