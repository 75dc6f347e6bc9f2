/*
 * Sealed Prism event that delivers one IDevice to its subscribers.
 */
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DeviceSelectedEvent : PubSubEvent<IDevice>
    {

    }
}
