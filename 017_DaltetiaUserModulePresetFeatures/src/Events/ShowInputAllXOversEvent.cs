/*
 * Prism aggregator event whose payload is one InputDspViewModel instance for subscribers.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class ShowInputAllXOversEvent : PubSubEvent<InputDspViewModel>
    {
    }
}
