/*
 * Prism aggregator event whose subscribers receive a PresetViewModel as payload.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class ShowAllChannelsEvent : PubSubEvent<PresetViewModel>
    {
    }
}
