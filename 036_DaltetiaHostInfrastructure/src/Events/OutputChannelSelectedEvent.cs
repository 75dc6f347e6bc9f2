namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event published when an output channel is selected.
/// </summary>
/// <remarks>
/// See the <see cref="OutputChannelSelectedEventPayload"/> struct for more info on what is published with this event.
/// </remarks>
public sealed class OutputChannelSelectedEvent : PubSubEvent<OutputChannelSelectedEventPayload>
{
}
