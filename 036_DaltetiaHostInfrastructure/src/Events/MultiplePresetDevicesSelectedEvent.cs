/*
 * Sealed Prism event delivering a List of IDevice objects to subscribers.
 */
using System.Collections.Generic;
using Prism.Events;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class MultiplePresetDevicesSelectedEvent: PubSubEvent<List<IDevice>>
    {
    }
}
