using Daltetia.IO;
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Event to fire when the IO module
    /// detects that a device is removed
    /// </summary>
    public class DeviceRemovedEvent : PubSubEvent<IDevice>
    {

    }
}
