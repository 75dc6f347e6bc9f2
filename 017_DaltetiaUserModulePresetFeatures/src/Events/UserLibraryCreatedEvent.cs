/*
 * Prism aggregator event carrying an IUserDriveModulePresetLibraryProvider to its subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class UserLibraryCreatedEvent : PubSubEvent<IUserDriveModulePresetLibraryProvider>
    {
    }
}
