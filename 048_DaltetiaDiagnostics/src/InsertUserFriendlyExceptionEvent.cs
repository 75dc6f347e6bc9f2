/*
 * Prism event carrying a LogUserFriendlyExceptionInfo, which pairs an exception with a separate
 * message meant for users.
 */
namespace Daltetia.Diagnostics
{
    using Prism.Events;

    public sealed class InsertUserFriendlyExceptionEvent : PubSubEvent<LogUserFriendlyExceptionInfo>
    {        
    }
}
