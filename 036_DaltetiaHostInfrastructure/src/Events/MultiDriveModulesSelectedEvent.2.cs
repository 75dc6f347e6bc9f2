namespace Daltetia.Host.Infrastructure.Events;

using System.Collections.Generic;
using Prism.Events;

/// <summary>
/// Use when multiple drive modules are selected in the Device Setup window.
/// </summary>
public sealed class MultiDriveModulesSelectedEvent : PubSubEvent<IEnumerable<DriveModule>>
{
}
