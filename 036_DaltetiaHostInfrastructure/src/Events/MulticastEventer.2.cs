namespace Daltetia.Host.Infrastructure.Events;

using System;
using Prism.Events;
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.Diagnostics;

/// <summary>
/// Provides support for calling delegates of a multicast
/// delegate or event within their own <see langword="try"/>-<see langword="catch"/>
/// wrappers.
/// </summary>
/// <remarks>
/// Invoking <see cref="MulticastDelegate"/>s and <see cref="EventHandler"/>s will abandon
/// the remaining delegates if an exception occurs in the invoked method. This should never happen,
/// any exception thrown, whether foreseen or not, should be handled within the delegate itself.
/// <br/>
/// <br/>
/// Each instance of <see cref="MulticastEventer"/> is bound to "self" delegate instance.
/// <br/>
/// <br/>
/// This class is used to initialize and react to <see cref="PubSubEvent{TPayload}"/> created
/// in the framework, prior to the IoC providing the <see cref="IEventAggregator"/>.
/// see <see href="https://stackoverflow.com/a/37748092"/>
/// </remarks>
public static class MulticastEventer
{
    /// <summary>
    /// Stays null until Init runs, so a handler exception caught before then throws a
    /// NullReferenceException from the catch block.
    /// </summary>
    private static IEventAggregator _eventAggregator;

    /// <summary>
    /// Safely invokes each delegate of the <see cref="EventHandler"/> associated with this instance of
    /// <see cref="MulticastEventer"/>.
    /// </summary>
    /// <param name="self">The event handler delegate.</param>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">The event arguments.</param>
    public static void CallAllAndCatch<T>(this EventHandler<T> self, object sender, T args)
    {
        // A null handler means no subscribers, so nothing is called and nothing is logged.
        if (self == null)
        {
            return;
        }

        // Each delegate is called on its own so one failing handler cannot stop the rest from
        // running.
        var invocationList = self.GetInvocationList();
        foreach (var invocation in invocationList)
        {
            var callback = (EventHandler<T>)invocation;
            try
            {
                callback(sender, args);
            }
            catch (Exception ex)
            {
                // The exception is published instead of rethrown; later handlers in the list still
                // run.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = ex,
                    Details = TechnicalMessages.SafeInvokerFailedLogMsg,
                    Title = TechnicalMessages.ExceptionEventTitle,
                });
            }
        }
    }

    /// <summary>
    /// Safely invokes each delegate of the <see cref="EventHandler"/> associated with this instance of
    /// <see cref="MulticastEventer"/>.
    /// </summary>
    /// <param name="self">The event handler delegate.</param>
    /// <param name="sender">The event sender.</param>
    public static void CallAllAndCatch(this EventHandler self, object sender)
    {
        if (self == null)
        {
            return;
        }

        // Same per-delegate isolation as the generic overload, passing EventArgs.Empty as
        // arguments.
        var invocationList = self.GetInvocationList();
        foreach (var invocation in invocationList)
        {
            var callback = (EventHandler)invocation;
            try
            {
                callback(sender, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Requires Init to have been called, otherwise this line itself throws.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Title = TechnicalMessages.ExceptionEventTitle,
                    Details = TechnicalMessages.SafeInvokerFailedLogMsg,
                    Exception = ex,
                });
            }
        }
    }

    /// <summary>
    /// Must run once the event aggregator exists and before any CallAllAndCatch call can catch an
    /// exception.
    /// </summary>
    internal static void Init(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }
}
