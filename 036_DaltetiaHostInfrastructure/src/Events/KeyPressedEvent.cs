/*
 * Prism event that forwards a WPF KeyEventArgs instance to its subscribers.
 */
using Prism.Events;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Events
{
	public class KeyPressedEvent : PubSubEvent<KeyEventArgs>
    {
    }
}
