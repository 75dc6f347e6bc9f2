using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Shared meter tick loop, so any number of registered virtual devices are driven by a single loop
    /// rather than one timer each.
    ///
    /// <para>Lifecycle: <see cref="Register"/> starts the loop when the first callback is added and
    /// <see cref="Unregister"/> stops it when the last one is removed, so no work is done while no
    /// <see cref="GenerateMeterNoiseProvider"/> is running.</para>
    /// </summary>
    [Export(typeof(MeterNoiseScheduler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MeterNoiseScheduler : IDisposable
    {
        /// <summary>
        /// The delay starts after the callbacks finish, so the real period is callback time plus 33
        /// ms, roughly 30 ticks per second at best.
        /// </summary>
        private const int TickIntervalMs = 33;

        private readonly object _gate = new object();
        private readonly List<Action> _callbacks = new List<Action>();
        private CancellationTokenSource _cancelSource;
        private Task _loopTask;
        private bool _isDisposed;

        public void Register(Action tickCallback)
        {
            if (tickCallback == null) throw new ArgumentNullException(nameof(tickCallback));
            lock (_gate)
            {
                // Duplicate registrations and registrations after Dispose are ignored. The loop
                // starts only on the transition from zero to one callback.
                if (_isDisposed || _callbacks.Contains(tickCallback)) return;
                _callbacks.Add(tickCallback);
                if (_callbacks.Count == 1)
                {
                    StartLoop();
                }
            }
        }

        public void Unregister(Action tickCallback)
        {
            if (tickCallback == null) return;
            lock (_gate)
            {
                // Removing an unknown callback is a no-op, so a repeated Unregister cannot stop a
                // loop that others still use.
                if (!_callbacks.Remove(tickCallback)) return;
                if (_callbacks.Count == 0)
                {
                    StopLoop();
                }
            }
        }

        private void StartLoop()
        {
            // Called with _gate held.
            var cts = new CancellationTokenSource();
            _cancelSource = cts;
            var token = cts.Token;

            // Async loop: awaiting Task.Delay frees the thread-pool thread between ticks. When StopLoop
            // cancels, the pending delay completes immediately and the loop exits.
            _loopTask = Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        Action[] snapshot;
                        lock (_gate)
                        {
                            // The copy lets callbacks call Register or Unregister, which take
                            // _gate, without changing the list mid-iteration. A callback removed
                            // during a pass may still run once.
                            snapshot = _callbacks.ToArray();
                        }

                        foreach (var callback in snapshot)
                        {
                            try { callback(); }
                            catch (Exception exception)
                            {
                                // A single callback throwing must not kill the loop - other devices
                                // still need to be driven. Trace for diagnostics, keep going.
                                Trace.WriteLine(exception.ToString());
                            }
                        }

                        // Passing the token makes a cancelled delay throw
                        // OperationCanceledException, which ends the loop below.
                        await Task.Delay(TickIntervalMs, token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Expected on StopLoop's Cancel() - exit cleanly.
                }
            }, token);
        }

        private void StopLoop()
        {
            // Called with _gate held.
            var cts = _cancelSource;
            var loopTask = _loopTask;
            _cancelSource = null;
            _loopTask = null;

            // Null when no loop was started, for example Dispose with nothing registered.
            if (cts == null) return;

            try { cts.Cancel(); }
            catch { /* teardown best-effort */ }

            if (loopTask != null)
            {
                // Dispose the CTS once the loop task has observed cancellation, but do NOT block the caller.
                // StopLoop is usually reached from a callback running on the loop itself while _gate is
                // held, so waiting for the loop here would deadlock.
                loopTask.ContinueWith(_ => cts.Dispose(), TaskScheduler.Default);
            }
            else
            {
                cts.Dispose();
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                if (_isDisposed) return;
                _isDisposed = true;
                _callbacks.Clear();
                StopLoop();
            }
        }
    }
}
