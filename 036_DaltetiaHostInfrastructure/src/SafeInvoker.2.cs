using System;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Runs an action and turns any exception into a false result, optionally publishing it through
    /// the event aggregator set by Init.
    /// </summary>
    public static class SafeInvoker
    {
        private static IEventAggregator _eventAggregator;

        public static bool TryInvoke(Action action, bool logError = true)
        {
            try
            {
                action();
            return true;
            }
            catch (Exception e)
            {
                // Logging reads the aggregator stored by Init, so Init has to run before a failing
                // call with logError true; with logError false the exception is dropped silently.
                if (logError)
                {
                    _eventAggregator
                     .GetEvent<InsertExceptionEvent>()
                     .Publish(new LogExceptionInfo
                     {
                         Exception = e,
                         Details = Properties.TechnicalMessages.SafeInvokerFailedLogMsg,
                         Title = Properties.TechnicalMessages.ExceptionEventTitle
                     });
                }

                return false;
            }
        }

        internal static void Init(IEventAggregator eventAggregator) => _eventAggregator = eventAggregator;
    }
}
