using Prism.Events;
using Daltetia.Branding;

namespace Daltetia.Host.Infrastructure.Events
{
    /*
     * Just raises a NewVirtualDeviceInfo object.
     */

    public sealed class CreateVirtualDeviceEvent : PubSubEvent<NewVirtualDeviceInfo>
    {

    }
}
