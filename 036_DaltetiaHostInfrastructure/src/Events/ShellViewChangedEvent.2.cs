namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event used to convey a <see cref="ShellViews"/> state.
/// </summary>
public class ShellViewChangedEvent : PubSubEvent<ShellViews>
{
}
