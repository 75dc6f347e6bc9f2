/*
 * Prism aggregator event that carries a Folder payload to its subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowRepositoryToDeviceMemoryEvent : PubSubEvent<Folder>
    {
    }
}
