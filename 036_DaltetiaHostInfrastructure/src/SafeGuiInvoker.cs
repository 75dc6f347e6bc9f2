/*
 * Runs delegates on the WPF application dispatcher and reports failures as InsertExceptionEvent
 * through the aggregator given to Init. The TryInvoke methods swallow exceptions and return false.
 * They also return false when no application or dispatcher exists. Invoke and the safe InvokeAsync
 * methods log and rethrow, and they read Application.Current without checking it. The
 * InvokeAsyncUnsafe methods add no handling, and InvokeAsync(Action) builds on one of them.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Properties;

namespace Daltetia.Host.Infrastructure
{
    public static class SafeGuiInvoker
    {
        public static bool TryInvoke(Action action, bool logError = true)
        {
            if (Application.Current == null || Application.Current.Dispatcher == null) return false;

            // Dispatcher.Invoke blocks the caller until the lambda has run on the dispatcher
            // thread. The bool it returns is the method's result.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    action();
                    return true;
                }
                catch (InvalidOperationException ioe)
                {
                    // An InvalidOperationException also triggers a debug assertion when a debugger
                    // is attached. After that it is logged like any other failure.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debug.Assert(false, "Investigate de bugz");
                    }
                    // With logError false the failure is silent, but the method still returns
                    // false.
                    if (logError)
                    {
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                            new LogExceptionInfo
                            {
                                Exception = ioe,
                                Details   = TechnicalMessages.SafeInvokerFailedLogMsg,
                                Title     = TechnicalMessages.ExceptionEventTitle
                            });
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    if (logError)
                    {
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                            new LogExceptionInfo
                            {
                                Exception = ex,
                                Details   = TechnicalMessages.SafeInvokerFailedLogMsg,
                                Title     = TechnicalMessages.ExceptionEventTitle
                            });
                    }
                    return false;
                }
            });
        }

        public static bool TryInvoke<T>(Func<T> function, out T result, bool logError = true)
        {
            if (Application.Current == null || Application.Current.Dispatcher == null)
            {
                result = default(T);
                return false;
            }

            // The lambda returns a ResultInfo so that both the value and the success flag come
            // back across the thread.
            var resultInfo = Application.Current.Dispatcher.Invoke(() =>
            {
                // Result starts as default, so a failed call hands default(T) to the out
                // parameter.
                var ret = new ResultInfo<T>() { Result = default(T) };

                try
                {
                    ret.Result = function();
                    // This is reached only if function returns. A throw leaves Sucess false.
                    ret.Sucess = true;

                    return ret;
                }
                catch (Exception ex)
                {
                    if (logError)
                    {
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                            new LogExceptionInfo
                            {
                                Exception = ex,
                                Details   = TechnicalMessages.SafeInvokerFailedLogMsg,
                                Title     = TechnicalMessages.ExceptionEventTitle
                            });
                    }
                    return ret;
                }
            });

            result = resultInfo.Result;

            return resultInfo.Sucess;
        }

        public static T Invoke<T>(Func<T> action, bool logError = true)
        {
            T t;

            try
            {
                // Exceptions from the action come back through Dispatcher.Invoke, are logged, and
                // are rethrown with their stack intact. A missing application also ends here as an
                // exception.
                t = Application.Current.Dispatcher.Invoke(new Func<T>(() => action()));
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    // This path uses literal texts rather than the TechnicalMessages resources.
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                        new LogExceptionInfo
                        {
                            Exception = ex,
                            Details   = "Safe Invoker failed",
                            Title     = "Exception"
                        });
                }
                throw;
            }

            return t;
        }

        public static async Task<T> InvokeAsync<T>(Func<T> action, bool logError = true, DispatcherPriority priority = DispatcherPriority.Render)
        {
            try
            {
                // Awaiting the dispatcher operation rethrows any exception from the action into
                // this catch. The default priority is Render.
                return await Application.Current.Dispatcher.InvokeAsync(() => action(), priority);
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                        new LogExceptionInfo
                        {
                            Exception = ex,
                            Details   = TechnicalMessages.SafeInvokerFailedLogMsg,
                            Title     = TechnicalMessages.ExceptionEventTitle
                        });
                }
                throw;
            }
        }

        public static async Task InvokeAsync(Action action, int delayMillisecs = 0, bool logError = true)
        {
            try
            {
                // Both the optional delay and the dispatcher call are awaited here, so failures
                // from either are logged before being rethrown.
                await InvokeAsyncUnsafe(action, delayMillisecs, logError);

                // we want any waiting to be done inside the 'try-catch'
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                        new LogExceptionInfo { Exception = ex, Details = TechnicalMessages.SafeInvokerFailedLogMsg, Title = TechnicalMessages.ExceptionEventTitle });
                }
                throw;
            }
        }

        public static async Task InvokeAsyncUnsafe(Action action, int delayMillisecs = 0, bool logError = true)
        {
            // With a delay of zero or less, no wait happens. ConfigureAwait(false) lets the
            // continuation after the delay run off the captured context before the action is
            // queued.
            if (delayMillisecs > 0) await Task.Delay(delayMillisecs).ConfigureAwait(false);
            // Exceptions from the action surface to the caller without being logged.
            await Application.Current.Dispatcher.InvokeAsync(action);
        }

        public static async Task<T> InvokeAsyncUnsafe<T>(Func<T> fn, int delayMillisecs = 0, bool logError = true)
        {
            if (delayMillisecs > 0) await Task.Delay(delayMillisecs).ConfigureAwait(false);
            return await Application.Current.Dispatcher.InvokeAsync(fn);
        }

        /// <summary>
        /// Called from InfrastructureBootstrapper.Start. A later call replaces the stored
        /// aggregator.
        /// </summary>
        internal static void Init(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Carries the outcome and the value out of the dispatcher lambda in TryInvoke&lt;T&gt;.
        /// </summary>
        private class ResultInfo<T>
        {
            public bool Sucess { get; set; }
            public T Result { get; set; }
        }

        private static IEventAggregator _eventAggregator;
    }
}
