/*
 * Runs an action and turns any exception into a false result, optionally logging it through the
 * event aggregator set by Init.
 */
using System;
using Prism.Events;
using Daltetia.Diagnostics;
using Properties = Daltetia.Host.Infrastructure.Properties;
namespace Daltetia.Host.Infrastructure {
    public static class SafeInvoker {
        private static IEventAggregator? _eventAggregator;
        /// <summary>
        /// Returns true when the action completes and false when it throws; the exception is not
        /// rethrown.
        /// </summary>
        public static bool TryInvoke(Action action, bool logError = true) {
            try {
                action.Invoke();
                return true;
            }
            catch(Exception e) {
                if(logError) {
                    // Init must have run before a failing call with logging on, because the
                    // aggregator is read here.
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo() {
                        Exception = e,
                        Details = Properties.TechnicalMessages.SafeInvokerFailedLogMsg,
                        Title = Properties.TechnicalMessages.ExceptionEventTitle
                    });
                }

                return false;
            }
        }

        /// <summary>
        /// Stores the aggregator used for all later logging.
        /// </summary>
        internal static void Init(IEventAggregator eventAggregator) {
            _eventAggregator = eventAggregator;
        }
    }
}
