/*
 * Prism aggregator event delivering a Folder instance to each subscriber.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class FolderSelectedEvent : PubSubEvent<Folder>
    {
    }
}
