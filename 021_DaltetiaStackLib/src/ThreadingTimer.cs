/*
 * Wraps System.Threading.Timer so callers can start, restart and stop periodic Tick events, which
 * fire on thread-pool threads.
 */
using System;
using System.Threading;

namespace Daltetia.StackLib
{
    /// <summary>
    /// Timer implementation on top of <see cref="System.Threading.Timer"/>
    /// </summary>
    public sealed class ThreadingTimer : IDisposable
    {
        private Timer _timer;

        // ***************************************************
        public event EventHandler Tick = delegate { };

        // ***************************************************
        public void Start(int period)
        {
            if (this._timer == null)
            {
                // Due time 0 makes the first Tick fire at once, then every period milliseconds; a
                // later Start re-arms the same timer.
                this._timer = new Timer(this.TimerCallback, null, 0, period);
            }
            else
            {
                this._timer.Change(0, period);
            }
        }

        // ***************************************************
        public void Dispose()
        {
            this._timer?.Dispose();
        }

        // ***************************************************
        private void TimerCallback(object state)
        {
            this.Tick(this, EventArgs.Empty);
        }

        // ***************************************************
        public void Stop()
        {
            // Pauses without disposing so Start can resume; it needs a prior Start, since _timer
            // is only created there.
            this._timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
