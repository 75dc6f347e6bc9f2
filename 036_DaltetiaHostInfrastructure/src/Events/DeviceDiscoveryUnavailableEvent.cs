using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Used to indicate some condition needs to be resolved in toggling functions found
    /// in some specific menu.
    /// </summary>
    public sealed class DeviceDiscoveryUnavailableEvent : PubSubEvent<WarningEventInfo>
    {

    }
}
