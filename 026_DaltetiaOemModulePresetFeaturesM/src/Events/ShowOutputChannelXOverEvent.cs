/*
 * Prism aggregator event that carries an OutputDspViewModel payload to its subscribers.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowOutputChannelXOverEvent : PubSubEvent<OutputDspViewModel>
    {
    }
}
