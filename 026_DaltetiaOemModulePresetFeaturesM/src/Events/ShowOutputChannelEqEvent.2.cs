/*
 * Prism event carrying an OutputDspViewModel, distinct by type from other output events.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowOutputChannelEqEvent : PubSubEvent<OutputDspViewModel>{}
}
