using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    /*
     * Event triggered when DeleteVirtualDeviceCommand is executed.
     * Raises the IDevice selected in the DataGrid.
     */

    public sealed class RemoveVirtualDeviceEvent : PubSubEvent<IDevice>
    {

    }
}
