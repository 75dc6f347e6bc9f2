/*
 * Runs an action and turns any exception it throws into a false result instead of letting it
 * propagate. When logging is on, the exception is published as an InsertExceptionEvent through the
 * Prism event aggregator.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.Diagnostics;
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(SafeInvokerProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SafeInvokerProvider
    {
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public SafeInvokerProvider(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool TryInvoke(Action action, bool logError = true)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                // Passing logError as false swallows the failure without publishing any event, so
                // the caller only sees false.
                if (logError) _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Details = TechnicalMessages.SafeInvokerFailedLogMsg, Title = TechnicalMessages.ExceptionEventTitle });
                return false;
            }
        }
    }
}
