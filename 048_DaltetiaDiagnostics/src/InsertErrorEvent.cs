/*
 * Prism event carrying LogInformation; since info and warning events share that payload, only the
 * event type marks an entry as an error.
 */
namespace Daltetia.Diagnostics
{
    using Prism.Events;

    public sealed class InsertErrorEvent : PubSubEvent<LogInformation>
    {        
    }
}
