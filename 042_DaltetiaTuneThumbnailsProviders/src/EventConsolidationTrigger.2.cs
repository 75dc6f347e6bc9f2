/*
 * Debounces a callback: each Restart restarts a one-shot 400 ms timer, so the action runs once,
 * 400 ms after the latest call. With a debugger attached, a flag stops runs from overlapping.
 */
namespace Daltetia.Tune.Thumbnails.Providers {
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Timers;

    internal sealed class EventConsolidationTrigger : IDisposable {
        private const int STARTING = 1;
        private const int EXECUTING = 2;

        private Action _trigger;
        private readonly System.Timers.Timer _timer;
        private int _running = NOT_RUNNING;
        private const int NOT_RUNNING = 0;
        private bool _isDisposed;

        public EventConsolidationTrigger(Action trigger) {
            this._trigger = trigger;
            // AutoReset false makes the timer fire once per Start instead of repeating.
            _timer = new System.Timers.Timer(400) { AutoReset = false, };

            if (Debugger.IsAttached) {
                _timer.Elapsed += this.Debug_Timer_Elapsed;
            } else {
                _timer.Elapsed += this.Timer_Elapsed;
            }
        }

        private void Debug_Timer_Elapsed(object sender, ElapsedEventArgs e) {
            // Only the thread that moves _running from NOT_RUNNING to STARTING runs the trigger;
            // an elapse arriving meanwhile is dropped, not queued.
            if (Interlocked.CompareExchange(ref _running, STARTING, NOT_RUNNING) == NOT_RUNNING) {
                Interlocked.Exchange(ref _running, EXECUTING);
                _trigger();
                Interlocked.Exchange(ref _running, NOT_RUNNING);
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e) => _trigger();

        public void Dispose() {
            if (!_isDisposed) {

                _timer.Elapsed -= this.Timer_Elapsed;
                _timer.Dispose();
                _trigger = null;
                _isDisposed = true;
            }
        }

        public void Restart() {
            // Stopping before starting resets the countdown, so calls 100 ms apart keep pushing
            // the single run back.
            _timer.Stop();
            _timer.Start();
        }
    }
}
