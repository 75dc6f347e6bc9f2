using CountlyAnalytics;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Diagnostics.CodeAnalysis;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers {
    [ExcludeFromCodeCoverage]
    [CountlyAnalyticsIgnore]
    // Provides a trigger in which many threads have an event to fire at once and you want to fault tolerantly invoke the trigger proper one single time.
    internal sealed class EventConsolidationTrigger : IDisposable {

        private Action _trigger;
        private readonly System.Timers.Timer _timer;
        private bool _isDisposed;
        private const int STARTING = 1;
        private const int EXECUTING = 2;
        private const int NOT_RUNNING = 0;
        private int _running = NOT_RUNNING;

        /// <summary>
        /// This class will throttle multiple repetitive calls by only executing a single trigger action after at least a given delay has occurred.
        /// </summary>
        /// <param name="delayMilliseconds">The minimal amount of delay after the last throttled invokation before the trigger action is actually executed.</param>
        /// <param name="trigger">The action that will be called exactly once after the timer has elapsed.</param>
        public EventConsolidationTrigger(int delayMilliseconds, Action trigger) {

            _trigger = trigger;
            // With AutoReset off the timer fires once per Start and not periodically.
            _timer = new System.Timers.Timer(delayMilliseconds) { AutoReset = false };
            // The handler is chosen once, when the instance is built; attaching a debugger later
            // does not switch it.
            if (Debugger.IsAttached) {
                _timer.Elapsed += Debug_Timer_Elapsed;
            } else {
                _timer.Elapsed += Timer_Elapsed;
            }
        }

        /// <summary>
        /// Used while a debugger is attached; runs the trigger only when it is not already running
        /// </summary>
        private void Debug_Timer_Elapsed(object sender, ElapsedEventArgs e) {

            // The interlocked state keeps a second elapse from running the trigger while one is
            // still executing; a call that loses the race is dropped, not queued.
            if (Interlocked.CompareExchange(ref _running, STARTING, NOT_RUNNING) == NOT_RUNNING) {
                Interlocked.Exchange(ref _running, EXECUTING);
                _trigger();
                Interlocked.Exchange(ref _running, NOT_RUNNING);
            }
        }

        /// <summary>
        /// While having an exception swallowed in a production environment is not ideal, it is (imo) trumped by the risk of exposing
        /// users to possible crashes. With that in mind, it is better not to run these callbacks on a windows forms thread context and
        /// instead run on a background thread, so that, should there be an exception it does not crash the application.
        /// See article: https://stackoverflow.com/questions/28886701/catching-exceptions-from-asynchronous-methods/28887182#28887182
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e) {
              // System.Timers.Timer runs this on a thread-pool thread, so the trigger must marshal
              // any UI work itself.
              _trigger();
        }

        public void Dispose() {

            if (!_isDisposed) {
                // Only the release handler is detached; the timer is disposed right after, so it
                // stops raising Elapsed.
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _trigger = null;
                _isDisposed = true;
            }

        }

        /// <summary>
        /// Stops the previous delay and restarts the timer with a new delay, thus throttling any multiple call triggers.
        /// </summary>
        public void Restart() {
            // Stop and Start together restart the full delay from now.
            _timer.Stop();
            _timer.Start();
        }
    }
}
