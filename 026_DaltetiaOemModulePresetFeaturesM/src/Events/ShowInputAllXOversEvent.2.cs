/*
 * Prism event carrying an InputDspViewModel, separate by type from other input events.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowInputAllXOversEvent : PubSubEvent<InputDspViewModel>{}
}
