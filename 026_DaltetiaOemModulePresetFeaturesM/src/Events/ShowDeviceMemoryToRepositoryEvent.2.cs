/*
 * Prism event delivering an IDevice instance to each of its subscribers.
 */
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowDeviceMemoryToRepositoryEvent : PubSubEvent<IDevice>{}
}
