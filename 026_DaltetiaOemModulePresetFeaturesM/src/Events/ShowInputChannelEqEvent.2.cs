/*
 * Prism pub-sub event passing an InputDspViewModel to each subscriber.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowInputChannelEqEvent : PubSubEvent<InputDspViewModel>{}
}
