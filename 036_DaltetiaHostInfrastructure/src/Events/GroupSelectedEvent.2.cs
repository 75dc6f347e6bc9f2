namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;

/// <summary>
/// Signals a <see cref="GroupModel"/> has been selected in the GroupLibrary.
/// </summary>
public sealed class GroupSelectedEvent : PubSubEvent<GroupModel>
{
}
