/*
 * Prism pub-sub event that hands a PresetViewModel to each subscriber.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowAllChannelsEvent : PubSubEvent<PresetViewModel>{}
}
