/*
 * Prism pub-sub event that passes a PresetInfoViewModel to each subscriber.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class PresetSelectedEvent : PubSubEvent<PresetInfoViewModel>{}
}
