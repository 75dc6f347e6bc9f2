namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Applies to multiple preset drive modules that are not live drive modules.
/// </summary>
public sealed class DriveModulePresetExplorerSelectedEvent : PubSubEvent<DriveModule>
{
}
