/*
 * Extension methods invoke each delegate in an event's invocation list separately, in list order.
 * For any delegate that throws, they publish an InsertExceptionEvent through Prism's aggregator
 * and then continue. The aggregator lives in a static field that only Init sets, so Init must run
 * before any subscriber throws. Otherwise the catch block would dereference a null field and its
 * exception would escape to the caller. The generic overload forwards the caller's args; the plain
 * overload passes EventArgs.Empty.
 */
using Prism.Events;
using Daltetia.Diagnostics;
using System;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Events
{
    /*
     * Invokes every subscriber of an event on its own, so that an exception thrown by one
     * subscriber is logged and does not keep the remaining subscribers from being called.
     */

    public static class MulticastEventer
    {
        private static IEventAggregator _eventAggregator;

        public static void CallAllAndCatch<T>(this EventHandler<T> self, object sender, T args)
        {
            // A null delegate means no subscribers, so there is nothing to call.
            if (self == null) return;
            // Delegates are immutable, so this array is a snapshot: handlers added or removed
            // while the loop runs do not affect this call.
            Delegate[] subscribers = self.GetInvocationList();

            for (int i = 0; i < subscribers.Length; i++)
            {
                // The invocation list of an EventHandler<T> holds only EventHandler<T> delegates,
                // so this cast matches.
                EventHandler<T> subscriber = (EventHandler<T>)subscribers[i];
                try
                {
                    subscriber(sender, args);
                }
                catch (Exception exception)
                {
                    // The exception is logged, not rethrown, and the loop continues with the next
                    // subscriber.
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                    {
                        Exception = exception,
                        Details = Properties.TechnicalMessages.SafeInvokerFailedLogMsg,
                        Title = Properties.TechnicalMessages.ExceptionEventTitle
                    });
                }
            }
        }


        
        /*
         * This method is for standard EventHandlers that don't feature ambiguous types.
         */
        
        public static void CallAllAndCatch(this EventHandler self, object sender)
        {
            if (self == null) return;
            Delegate[] subscribers = self.GetInvocationList();

            for (int i = 0; i < subscribers.Length; i++)
            {
                EventHandler subscriber = (EventHandler)subscribers[i];
                try
                {
                    // Handlers of this overload always receive EventArgs.Empty as their arguments.
                    subscriber(sender, EventArgs.Empty);
                }
                catch (Exception exception)
                {
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                    {
                        Exception = exception,
                        Details = Properties.TechnicalMessages.SafeInvokerFailedLogMsg,
                        Title = Properties.TechnicalMessages.ExceptionEventTitle
                    });
                }
            }
        }

        /// <summary>
        /// Internal, so only this assembly can set the aggregator; a second call replaces the first
        /// for all later invocations.
        /// </summary>
        internal static void Init(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }
    }

}
