/*
 * Sealed Prism event that delivers a single DriveModule to subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DriveModulePresetExplorerSelectedEvent : PubSubEvent<DriveModule>
    {
    }
}
