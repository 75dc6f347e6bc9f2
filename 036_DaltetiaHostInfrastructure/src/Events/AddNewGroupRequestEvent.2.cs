namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;

/// <summary>
/// Emitted when a request is made to add a new group to the Group Library.
/// </summary>
public class AddNewGroupRequestEvent : PubSubEvent
{
}
