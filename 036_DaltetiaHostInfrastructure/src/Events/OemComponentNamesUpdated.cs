/*
 * Prism event whose payload is a List of IDevice objects.
 */
using Prism.Events;
using Daltetia.IO;
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Events
{
    public class OemComponentNamesUpdated : PubSubEvent<List<IDevice>>
    {
    }
}
