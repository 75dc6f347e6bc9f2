/*
 * Public Prism event that carries a ChartTypes value to its subscribers.
 */
using Prism.Events;

using Daltetia.Tune.Charting;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    public sealed class SetChartTypeEvent : PubSubEvent<ChartTypes>
    {
    }
}
