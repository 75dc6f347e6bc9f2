/*
 * Prism aggregator event whose subscribers receive an OutputDspViewModel as payload.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class ShowOutputChannelEqEvent : PubSubEvent<OutputDspViewModel>
    {
    }
}
