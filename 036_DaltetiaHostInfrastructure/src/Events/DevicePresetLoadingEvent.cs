/*
 * Sealed Prism event whose payload is a single boolean flag.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DevicePresetLoadingEvent: PubSubEvent<bool>
    {
    }
}
