/*
 * Prism pub-sub event that hands a LibraryViewModel to each subscriber.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class LibraryDeletedEvent : PubSubEvent<LibraryViewModel>{}
}
