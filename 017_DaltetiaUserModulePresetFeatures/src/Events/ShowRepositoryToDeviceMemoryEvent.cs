/*
 * Prism aggregator event whose subscribers receive a Folder instance as payload.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class ShowRepositoryToDeviceMemoryEvent : PubSubEvent<Folder>
    {
    }
}
