/*
 * Prism event carrying LogInformation; unlike the error and warning events, this class is not
 * sealed, so it can be subclassed.
 */
namespace Daltetia.Diagnostics
{
    using Prism.Events;

    public class InsertInfoEvent : PubSubEvent<LogInformation>
    {        
    }
}
