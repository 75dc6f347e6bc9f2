/*
 * Prism event passing an IMasterDriveModulePresetLibraryProvider to its subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class InitialLibraryCreatedEvent : PubSubEvent<IMasterDriveModulePresetLibraryProvider>{}
}
