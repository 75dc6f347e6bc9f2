/*
 * Prism event that delivers an OutputDspViewModel to its subscribers.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowOutputChannelXOverEvent : PubSubEvent<OutputDspViewModel>{}
}
