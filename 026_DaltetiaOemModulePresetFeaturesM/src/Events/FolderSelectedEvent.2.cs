/*
 * Prism event with a Folder payload, kept apart from other Folder events by its type.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class FolderSelectedEvent : PubSubEvent<Folder>{}
}
