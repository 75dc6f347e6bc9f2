/*
 * Prism aggregator event that carries an IDevice payload to its subscribers.
 */
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowDeviceMemoryToRepositoryEvent : PubSubEvent<IDevice>
    {
    }
}
