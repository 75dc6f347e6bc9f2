/*
 * Prism aggregator event that carries a PresetViewModel payload to its subscribers.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowAllChannelsEvent : PubSubEvent<PresetViewModel>
    {
    }
}
