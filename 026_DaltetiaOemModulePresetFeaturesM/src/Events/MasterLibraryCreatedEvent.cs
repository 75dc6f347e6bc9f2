/*
 * Prism aggregator event that carries an IMasterDriveModulePresetLibraryProvider payload to
 * subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class MasterLibraryCreatedEvent : PubSubEvent<IMasterDriveModulePresetLibraryProvider>
    {
    }
}
