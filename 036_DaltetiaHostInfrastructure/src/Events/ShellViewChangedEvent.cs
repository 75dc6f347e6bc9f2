using Prism.Events;
using Daltetia.ComponentName;

namespace Daltetia.Host.Infrastructure.Events
{
	/// <summary>
	/// Carries the new ShellViews value to subscribers.
	/// </summary>
	public class ShellViewChangedEvent : PubSubEvent<ShellViews>
    {
    }
}
