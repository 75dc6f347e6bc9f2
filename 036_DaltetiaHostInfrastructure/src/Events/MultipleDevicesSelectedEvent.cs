/*
 * Sealed Prism event whose payload is a List of IDevice objects.
 */
using System.Collections.Generic;
using Prism.Events;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
	public sealed class MultipleDevicesSelectedEvent: PubSubEvent<List<IDevice>>
    {
    }
}
