/*
 * Prism pub-sub event that passes a Folder object to each subscriber.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class FolderDeletedEvent : PubSubEvent<Folder>{}
}
