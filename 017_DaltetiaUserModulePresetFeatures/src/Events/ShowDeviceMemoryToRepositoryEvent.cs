/*
 * Prism aggregator event handing an IDevice instance to each of its subscribers.
 */
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class ShowDeviceMemoryToRepositoryEvent : PubSubEvent<IDevice>
    {
    }
}
