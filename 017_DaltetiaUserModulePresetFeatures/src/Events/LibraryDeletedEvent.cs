/*
 * Prism aggregator event that hands subscribers a LibraryViewModel as its payload.
 */
using Prism.Events;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class LibraryDeletedEvent : PubSubEvent<LibraryViewModel>
    {
    }
}
