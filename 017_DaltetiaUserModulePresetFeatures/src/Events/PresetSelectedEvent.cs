/*
 * Prism aggregator event whose subscribers receive a PresetInfoViewModel as payload.
 */
using Prism.Events;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class PresetSelectedEvent : PubSubEvent<PresetInfoViewModel>
    {
    }
}
