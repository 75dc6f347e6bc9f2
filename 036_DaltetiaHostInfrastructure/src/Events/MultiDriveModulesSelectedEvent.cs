/*
 * Sealed Prism event delivering a sequence of DriveModule objects to subscribers.
 */
using System.Collections.Generic;
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class MultiDriveModulesSelectedEvent : PubSubEvent<IEnumerable<DriveModule>>
    {
    }
}
