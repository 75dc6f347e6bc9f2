/*
 * Prism aggregator event carrying a library provider; the import task publishes it after each
 * successful installation.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class UserLibraryInstalledEvent : PubSubEvent<IUserDriveModulePresetLibraryProvider>
    {
    }
}
