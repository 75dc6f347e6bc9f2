using System;
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Properties;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Provides an object to invoke actions safely (minimize try-catch logic all over the place).
    /// </summary>
    [Export( typeof( SafeInvokerProvider ) )]
    [PartCreationPolicy( CreationPolicy.NonShared )]
    // ReSharper disable once ClassNeverInstantiated.Local
    public sealed class SafeInvokerProvider
    {
        /// <summary>
        /// Used only to publish exceptions that TryInvoke swallows.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public SafeInvokerProvider( IEventAggregator eventAggregator )
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Invokes an safe to throw function.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        /// <param name="logError">if set to <c>true</c> logs any error that occured.</param>
        /// <returns>Whether the invokation was succesful</returns>
        public Boolean TryInvoke(Action action, bool logError = true)
        {
            // Every exception is caught, of any type, so the caller only learns of a failure
            // through the false return value.
            try
            {
                action.Invoke();

                return true;
            }
            catch (Exception en)
            {
                // When logError is false the failure is silent, and the return value is the only
                // signal left.
                if (logError)
                {
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                                                                              {
                                                                                  Exception = en,
                                                                                  Details =
                                                                                    TechnicalMessages.SafeInvokerFailedLogMsg,
                                                                                  Title =
                                                                                    TechnicalMessages.ExceptionEventTitle
                                                                              });
                }

                // Failure is returned rather than rethrown, so the caller's execution continues
                // after the error.
                return false;
            }
        }
    }
}
