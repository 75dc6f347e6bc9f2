/*
 * Declares two sealed Prism events: one carries an input-channel selection payload, the other an
 * output-channel selection payload.
 */
using Prism.Events;
using Daltetia.Data;
using Daltetia.ComponentName;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class InputChannelSelectedEvent : PubSubEvent<InputChannelSelectedEventPayload>
    {
    }

    public sealed class OutputChannelSelectedEvent : PubSubEvent<OutputChannelSelectedEventPayload>
    {
    }
}
