namespace Daltetia.Host.Infrastructure.Events;

using System.Collections.Generic;
using Prism.Events;

/// <summary>
/// Event triggered when multiple preset-only drive modules are selected simultaneously.
///
/// This event is specifically designed for selection scenarios involving multiple preset drive modules,
/// allowing subscribers to respond to selections where multiple PresetOnly modules are selected
/// at the same time.
///
/// To avoid conflicts, this event does not handle selections that include any live drive modules
/// (e.g., PresetOnly + InSessionDirect). For scenarios involving a mix of preset and live drive modules,
/// use <see cref="MultiDriveModulePresetExplorerSelectedEvent"/> instead.
///
/// Subscribers can use this event to perform operations specific to multiple preset-only drive module selections.
///
/// Example:
/// - Selecting drive modules (0, 0, 10, 10) and (0, 0, 20, 20) would trigger this event because
///   all selected resources are preset drive modules.
/// - Selecting drive modules (0, 0, 10, 10) and (0, 0, 20, 20), where one is preset-only and the
///   other is live, would not trigger this event; instead, <see cref="MultiDriveModulePresetExplorerSelectedEvent"/> would be triggered.
/// </summary>
public sealed class MultiplePresetDriveModulesSelectedEvent : PubSubEvent<IEnumerable<DriveModule>>
{
}
