/*
 * Prism event carrying the user preset library provider that an import opened.
 */
using Prism.Events;

using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    internal sealed class LibraryCreatedEvent : PubSubEvent<IUserDriveModulePresetLibraryProvider>
    {
    }
}
