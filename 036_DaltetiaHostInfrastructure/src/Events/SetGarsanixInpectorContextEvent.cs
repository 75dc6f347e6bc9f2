using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// This event is triggered when a drive module is selected in the mixer view.
    /// The GARSANIX Gain Phantom Panel view should behave like the Device Inspector
    /// and change its context according to the newly selected drive module.
    /// </summary>
    public sealed class SetGarsanixInpectorContextEvent : PubSubEvent<IDevice>
    {

    }
}
