/*
 * Prism event carrying a LibraryViewModel, distinct by type from other library events.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class PublicSelectedLibraryEvent : PubSubEvent<LibraryViewModel> { }
}
