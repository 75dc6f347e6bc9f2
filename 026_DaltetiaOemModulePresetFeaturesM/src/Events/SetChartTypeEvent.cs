/*
 * Prism aggregator event that carries a ChartTypes value to its subscribers.
 */
using Prism.Events;
using Daltetia.Tune.Charting;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class SetChartTypeEvent : PubSubEvent<ChartTypes>
    {
    }
}
