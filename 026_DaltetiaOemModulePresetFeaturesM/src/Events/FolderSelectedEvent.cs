/*
 * Prism aggregator event that carries a Folder to its subscribers; AddFolderCommand publishes the
 * newly created one.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class FolderSelectedEvent : PubSubEvent<Folder>
    {
    }
}
