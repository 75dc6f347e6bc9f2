using Prism.Events;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    /// <summary>
    /// Prism aggregator event without a payload; publishing it only notifies its subscribers.
    /// </summary>
    sealed class ShowLibrariesViewsEvent : PubSubEvent
    {
    }
}
