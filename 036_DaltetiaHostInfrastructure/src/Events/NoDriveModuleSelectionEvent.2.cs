namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Use to signal that no DriveModules are selected.
/// </summary>
public sealed class NoDriveModuleSelectionEvent : PubSubEvent
{
}
