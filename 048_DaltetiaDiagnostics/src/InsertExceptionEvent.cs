/*
 * Prism event carrying a LogExceptionInfo, which bundles the exception, its message, a title and a
 * timestamp.
 */
namespace Daltetia.Diagnostics
{
    using Prism.Events;

    public sealed class InsertExceptionEvent : PubSubEvent<LogExceptionInfo>
    {        
    }
}
