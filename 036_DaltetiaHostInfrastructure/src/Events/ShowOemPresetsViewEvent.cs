/*
 * Sealed Prism event carrying no payload; subscribers get only the signal.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class ShowOemPresetsViewEvent : PubSubEvent
    {
    }
}
