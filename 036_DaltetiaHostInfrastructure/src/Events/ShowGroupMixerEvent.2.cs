namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Emitted when a request is made for the group mixer editing view.
/// </summary>
/// <remarks>
/// Displaying and hiding the view is not the responsibility (nor
/// the configuration) of the <see cref="V.Tune.GroupLibrary"/> that triggers this event.
/// </remarks>
public sealed class ShowGroupMixerEvent : PubSubEvent
{
}
