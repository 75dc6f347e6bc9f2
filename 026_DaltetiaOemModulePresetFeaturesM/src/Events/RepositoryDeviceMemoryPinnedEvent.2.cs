/*
 * Prism pub-sub event that delivers a RepositoryDeviceMemoryViewModel instance to each subscriber.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class RepositoryDeviceMemoryPinnedEvent : PubSubEvent<RepositoryDeviceMemoryViewModel>{}
}
