/*
 * Prism aggregator event carrying a user drive preset library provider to subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class InitialUserLibraryCreatedEvent : PubSubEvent<IUserDriveModulePresetLibraryProvider>
    {
    }
}
