/*
 * Sealed Prism event whose payload is a sequence of IDriveModule instances.
 */
using Prism.Events;
using Daltetia.Session;
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DriveModulesPresetLoaded : PubSubEvent<IEnumerable<ModuleConfig.IDriveModule>>
    {
    }
}
