/*
 * Prism aggregator event delivering one LibraryViewModel instance to each subscriber.
 */
using Prism.Events;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class LibrarySelectedEvent : PubSubEvent<LibraryViewModel>
    {
    }
}
