/*
 * Prism event-aggregator event that delivers a DiagnosticEventInfo title and details to its
 * subscribers.
 */
namespace Daltetia.Diagnostics
{
    using Prism.Events;

    public sealed class DiagnosticEvent : PubSubEvent<DiagnosticEventInfo>
    {        
    }
}
