namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;

/// <summary>
/// Allows the cascading release of channels from group ownership after
/// the target group is returned.
/// </summary>
public sealed class UnlockGroupEvent : PubSubEvent<GroupModel>
{
}
