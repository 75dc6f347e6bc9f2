/*
 * Sealed Prism event whose payload is an IMasterDriveModulePresetLibraryProvider instance.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class MasterLibraryInstalledEvent : PubSubEvent<IMasterDriveModulePresetLibraryProvider>
    {

    }
}
