using Prism.Events;
using Daltetia.Branding;
using Daltetia.ComponentName;

namespace Daltetia.Host.Infrastructure.Events
{
    /*
     * Just raises a NewVirtualDeviceInfo object.
     */

    public sealed class CreateVirtualDeviceEvent : PubSubEvent<NewVirtualDeviceInfo>
    {

    }
}
