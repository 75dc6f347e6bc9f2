/*
 * Sealed Prism event with no payload; subscribers receive only the signal.
 */
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class GangFirmwareSelectedEvent : PubSubEvent
    {
    }
}
