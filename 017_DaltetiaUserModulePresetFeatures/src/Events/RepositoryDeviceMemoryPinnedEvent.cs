/*
 * Prism aggregator event passing a RepositoryDeviceMemoryViewModel instance to every subscriber
 * when published.
 */
using Prism.Events;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class RepositoryDeviceMemoryPinnedEvent : PubSubEvent<RepositoryDeviceMemoryViewModel>
    {
    }
}
