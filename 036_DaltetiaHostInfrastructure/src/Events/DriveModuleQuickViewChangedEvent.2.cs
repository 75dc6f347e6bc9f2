namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event used to convey a <see cref="DriveModuleQuickView"/> state.
/// </summary>
public sealed class DriveModuleQuickViewChangedEvent : PubSubEvent<DriveModuleQuickView>
{
}
