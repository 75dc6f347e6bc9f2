/*
 * Prism event whose payload is a ShellViews value for subscribers.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
	public class ShellViewChangedEvent : PubSubEvent<ShellViews>
    {
    }
}
