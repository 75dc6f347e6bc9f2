/*
 * Prism event carrying a sequence of IDeviceInfo entries as its payload.
 */
using System.Collections.Generic;
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    public class IncompatibleFirmwareAutoUpdateEvent : PubSubEvent<IEnumerable<IDeviceInfo>>
    {
    }
}
