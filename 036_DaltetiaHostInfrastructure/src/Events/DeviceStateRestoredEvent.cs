/*
 * Sealed Prism event carrying a single IDevice as its payload.
 */
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DeviceStateRestoredEvent : PubSubEvent<IDevice>
    {
    }
}
