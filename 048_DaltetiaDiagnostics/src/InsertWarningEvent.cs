/*
 * Prism event carrying LogInformation; subscribing to this type is what separates warnings from
 * info and error entries.
 */
namespace Daltetia.Diagnostics
{
    using Prism.Events;

    public sealed class InsertWarningEvent : PubSubEvent<LogInformation>
    {        
    }
}
