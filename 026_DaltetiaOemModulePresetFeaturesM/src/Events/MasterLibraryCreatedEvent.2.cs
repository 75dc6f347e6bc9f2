/*
 * Prism event handing an IMasterDriveModulePresetLibraryProvider to each of its subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class MasterLibraryCreatedEvent : PubSubEvent<IMasterDriveModulePresetLibraryProvider>{}
}
