namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event published when an input channel is selected.
/// </summary>
/// <remarks>
/// See the <see cref="InputChannelSelectedEventPayload"/> struct for more info on what is published with this event.
/// </remarks>
public sealed class InputChannelSelectedEvent : PubSubEvent<InputChannelSelectedEventPayload>
{
}
