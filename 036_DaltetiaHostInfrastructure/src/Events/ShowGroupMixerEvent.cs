/*
 * Sealed Prism event with no payload, raised purely as a signal.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class ShowGroupMixerEvent : PubSubEvent
    {

    }
}
