namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event published when clicking on area outside of the table to show all channels in the host module
/// </summary>
/// <remarks>
/// Event will producer Drive module selected.
/// </remarks>
public sealed class ShowAllChannelsEvent : PubSubEvent<DriveModule>
{
}
