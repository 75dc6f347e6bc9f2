/*
 * Prism event delivering a LibraryViewModel, with its own separate subscriber list.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class LibrarySelectedEvent : PubSubEvent<LibraryViewModel> { }
}
