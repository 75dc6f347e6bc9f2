/*
 * Prism aggregator event that carries a PresetInfoViewModel payload to its subscribers.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class PresetSelectedEvent : PubSubEvent<PresetInfoViewModel>
    {
    }
}
