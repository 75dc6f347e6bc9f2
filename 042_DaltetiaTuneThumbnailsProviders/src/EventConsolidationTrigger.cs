/*
 * Collapses a burst of calls into one deferred action. Each Restart stops and restarts a one-shot
 * 400 ms timer, so the action runs once, 400 ms after the last Restart in the burst. The
 * constructor picks the elapsed handler once, based on Debugger.IsAttached; the debugger handler
 * also guards against overlapping runs. Dispose disposes the timer and drops the action reference.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace Daltetia.Tune.Thumbnails.Providers
{
    sealed class EventConsolidationTrigger : IDisposable
    {
        private Action _trigger;
        private readonly System.Timers.Timer _timer;
        private bool _isDisposed = false;

        private const int STARTING = 1;
        private const int EXECUTING = 2;
        private const int NOT_RUNNING = 0;
        private int _running = NOT_RUNNING;
        public EventConsolidationTrigger(Action trigger)
        {
            _trigger = trigger;
            // AutoReset false makes the timer one-shot; otherwise one Restart would fire the
            // action every 400 ms.
            _timer = new System.Timers.Timer(400.0)
            {
                AutoReset = false
            };
            if (Debugger.IsAttached)
            {
                _timer.Elapsed += Debug_Timer_Elapsed;
            }
            else
            {
                _timer.Elapsed += Timer_Elapsed;
            }
        }

        private void Debug_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The CompareExchange succeeds only from NOT_RUNNING, so an Elapsed callback that
            // arrives while the action is still running returns without invoking it.
            if (Interlocked.CompareExchange(ref _running, STARTING, NOT_RUNNING) == NOT_RUNNING)
            {
                Interlocked.Exchange(ref _running, EXECUTING);
                _trigger.Invoke();
                Interlocked.Exchange(ref _running, NOT_RUNNING);
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
            => _trigger.Invoke();

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _trigger = null;
                _isDisposed = true;
            }
        }

        public void Restart()
        {
            _timer.Stop();
            _timer.Start();
        }
    }
}
