using System.Collections.Generic;
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Indiates devices that have an incompatible firmware and can be updated
    /// </summary>
    public class IncompatibleFirmwareAutoUpdateEvent : PubSubEvent<IEnumerable<IDeviceInfo>> {}
}
