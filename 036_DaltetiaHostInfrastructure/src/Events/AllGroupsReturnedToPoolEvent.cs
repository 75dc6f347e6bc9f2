/*
 * Sealed Prism pub/sub event carrying no payload, used purely as a signal.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class AllGroupsReturnedToPoolEvent : PubSubEvent
    {
    }
}
