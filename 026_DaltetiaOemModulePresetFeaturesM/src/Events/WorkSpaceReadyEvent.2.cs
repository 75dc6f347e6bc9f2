/*
 * Payload-free Prism event; subscribers are notified without any accompanying data.
 */
using Prism.Events;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class WorkSpaceReadyEvent : PubSubEvent { }
}
