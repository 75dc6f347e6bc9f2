/*
 * Prism aggregator event that carries an InputDspViewModel payload to its subscribers.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowInputAllXOversEvent : PubSubEvent<InputDspViewModel>
    {
    }
}
