/*
 * Prism aggregator event that carries a Folder to its subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class FolderDeletedEvent : PubSubEvent<Folder>
    {
    }
}
