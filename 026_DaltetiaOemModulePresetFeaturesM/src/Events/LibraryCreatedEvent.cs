/*
 * Declares a Prism pub/sub event that carries an IMasterDriveModulePresetLibraryProvider.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    sealed class LibraryCreatedEvent : PubSubEvent<IMasterDriveModulePresetLibraryProvider> { }
}
