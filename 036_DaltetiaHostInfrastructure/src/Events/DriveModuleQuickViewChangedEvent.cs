/*
 * Sealed Prism event whose payload is a DriveModuleQuickView value.
 */
using Prism.Events;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DriveModuleQuickViewChangedEvent : PubSubEvent<DriveModuleQuickView>
    {
    }
}
