/*
 * Runs a callback once, a fixed delay after Restart starts a one-shot System.Timers.Timer
 * (AutoReset is false), so the callback runs on a thread pool thread. The constructor picks the
 * Elapsed handler once. With a debugger attached, the _running flag guards the callback, so an
 * Elapsed that arrives while an earlier callback is still running is dropped. Otherwise the
 * callback runs unguarded. Dispose takes effect once: it detaches the release handler, disposes
 * the timer and clears the callback.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

internal sealed class EventConsolidationTrigger : IDisposable
{
    private Action _trigger;
    private readonly System.Timers.Timer _timer;
    private bool _isDisposed;

    public EventConsolidationTrigger(int delayMilliseconds, Action trigger)
    {
        _trigger = trigger;
        _timer = new System.Timers.Timer(delayMilliseconds) { AutoReset = false };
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
        // CompareExchange moves the flag from 0 to 1 only when no run is active. The flag returns
        // to 0 after the callback.
        if (Interlocked.CompareExchange(ref _running, STARTING, NOT_RUNNING) == NOT_RUNNING)
        {
            Interlocked.Exchange(ref _running, EXECUTING);
            _trigger();
            Interlocked.Exchange(ref _running, NOT_RUNNING);
        }
    }

    private void Timer_Elapsed(object sender, ElapsedEventArgs e) => _trigger();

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
        _timer.Start();
    }

    private const int STARTING = 1;
    private const int EXECUTING = 2;
    private const int NOT_RUNNING = 0;
    int _running = 0;
}
