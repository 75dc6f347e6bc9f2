namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;

/// <summary>
/// Allows the cascading release of channels from group ownership after
/// the target group is removed completely.
/// </summary>
public sealed class RemoveGroupEvent : PubSubEvent<GroupModel>
{
}
