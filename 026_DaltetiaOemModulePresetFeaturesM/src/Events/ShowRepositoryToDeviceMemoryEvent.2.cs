/*
 * Prism event handing a Folder to each subscriber, separate from other Folder events.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowRepositoryToDeviceMemoryEvent : PubSubEvent<Folder>{}
}
