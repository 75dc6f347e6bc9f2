namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using System.Windows.Input;

/// <summary>
/// Use to signal the a key arg sequence is complete. For example, the event is sent from PreviewKeyUp event.
/// </summary>
public class KeyPressedEvent : PubSubEvent<KeyEventArgs>
{
}
