/*
 * Sealed Prism event whose payload is a DeviceViewFunctions value.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DeviceViewFunctionCalledEvent : PubSubEvent<DeviceViewFunctions>
    {

    }
}
