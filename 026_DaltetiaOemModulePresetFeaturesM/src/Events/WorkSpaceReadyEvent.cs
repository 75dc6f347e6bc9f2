/*
 * Prism aggregator event with no payload, published and subscribed through IEventAggregator.
 */
using Prism.Events;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class WorkSpaceReadyEvent : PubSubEvent
    {
    }
}
