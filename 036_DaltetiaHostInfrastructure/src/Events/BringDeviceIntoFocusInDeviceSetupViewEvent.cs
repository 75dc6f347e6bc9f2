/*
 * Prism pub/sub event whose payload is the IDevice to act on.
 */
using Prism.Events;
using Daltetia.IO;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public class BringDeviceIntoFocusInDeviceSetupViewEvent : PubSubEvent<IDevice>
    {
    }
}
