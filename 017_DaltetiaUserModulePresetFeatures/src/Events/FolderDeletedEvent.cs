/*
 * Prism aggregator event whose subscribers receive a Folder as the payload.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class FolderDeletedEvent : PubSubEvent<Folder>
    {
    }
}
