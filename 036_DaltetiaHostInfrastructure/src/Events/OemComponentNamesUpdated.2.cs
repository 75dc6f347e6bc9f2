using System.Collections.Generic;
using Prism.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Indicates that a list of oem models had their Full name updated
    /// </summary>
    public class OemComponentNamesUpdated : PubSubEvent<List<IDevice>> { }
}
