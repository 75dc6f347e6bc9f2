/*
 * Payload-free Prism event; subscribers receive only the notification itself.
 */
using Prism.Events;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class AllLibrariesRemovedEvent : PubSubEvent{}
}
