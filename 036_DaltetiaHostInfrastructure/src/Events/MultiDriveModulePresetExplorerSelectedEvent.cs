/*
 * Sealed Prism event whose payload is a sequence of DriveModule instances.
 */
using System.Collections.Generic;
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class MultiDriveModulePresetExplorerSelectedEvent : PubSubEvent<IEnumerable<DriveModule>>
    {
    }
}
