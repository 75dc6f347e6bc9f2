/*
 * Sealed Prism event without a payload, published purely as a signal.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class NoDriveModuleSelectionEvent : PubSubEvent
    {
    }
}
