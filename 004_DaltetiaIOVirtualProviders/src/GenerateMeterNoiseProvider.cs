using System;
using System.ComponentModel;
using System.Diagnostics;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Meter driver for a single device model. Walks the device's meters, constructs an
    /// <see cref="IMeterValueSource"/> per meter (random, or an envelope-driven source when envelopes are
    /// available) and pushes payloads into each <c>InboundBinding</c> on every scheduler tick.
    ///
    /// <para>Lifecycle:</para>
    /// <list type="bullet">
    /// <item>Registers with the shared <see cref="MeterNoiseScheduler"/> only while the provider is started
    /// AND <see cref="MeterEnvelopePlaybackSettings.IsRunning"/> is true.</item>
    /// <item><see cref="IDisposable.Dispose"/> drains the meters to their idle payloads and then unregisters,
    /// so no further callbacks fire against a torn-down device.</item>
    /// </list>
    /// </summary>
    internal sealed class GenerateMeterNoiseProvider : IDisposable
    {
        // Tick-loop lifecycle. Stop is asynchronous - the callback is unregistered on the next tick.
        // ModeDraining is the step in between: when stop is requested, mode flips to Draining and the NEXT
        // tick runs ONLY the Idle lambdas and then unregisters. A Start in the meantime flips the mode back
        // to Running, and the draining tick then keeps the callback registered.
        private const int ModeStopped = 0;
        private const int ModeRunning = 1;
        private const int ModeDraining = 2;

        private readonly IDeviceModelLayout _device;
        private readonly MeterEnvelopePlaybackSettings _settings;
        private readonly MeterEnvelopeLibrary _library;
        private readonly MeterNoiseScheduler _scheduler;
        private readonly Random _randy;
        private readonly Action _tickCallback;
        private readonly object _gate = new object();
        /// <summary>
        /// Volatile because Tick reads the mode on the scheduler thread without taking _gate.
        /// </summary>
        private volatile int _mode = ModeStopped;
        /// <summary>
        /// Set under _gate but cleared by Tick outside it. EnsureLoopMatchesIsRunning writes it
        /// before _mode, so a tick that sees Running also sees the request.
        /// </summary>
        private volatile bool _rebuildRequested;
        /// <summary>
        /// Touched only under _gate. It mirrors whether _tickCallback is currently in the
        /// scheduler's list.
        /// </summary>
        private bool _registered;
        private bool _started;
        private bool _isDisposed;
        private MeterNoiseActions _actions;

        public GenerateMeterNoiseProvider(IDeviceModelLayout device,
                                          MeterEnvelopePlaybackSettings settings,
                                          MeterEnvelopeLibrary library,
                                          MeterNoiseScheduler scheduler)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _library = library ?? throw new ArgumentNullException(nameof(library));
            _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            _randy = new Random();
            // The same delegate instance is passed to both Register and Unregister.
            _tickCallback = Tick;
            // Only IsRunning changes are acted on. Dispose removes this handler.
            _settings.PropertyChanged += OnSettingsChanged;
        }

        public void Start()
        {
            lock (_gate)
            {
                _started = true;
                EnsureLoopMatchesIsRunning();
            }
        }

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MeterEnvelopePlaybackSettings.IsRunning)) return;
            lock (_gate)
            {
                EnsureLoopMatchesIsRunning();
            }
        }

        // Caller must hold _gate. Bring the registered-loop state in line with (started && isRunning).
        //   Start  : a rebuild of the actions is requested for the next tick; any in-flight drain is
        //            cancelled by flipping mode back to Running.
        //   Stop   : the callback stays registered, but mode flips to Draining so the next tick only runs
        //            the Idle lambdas and unregisters.
        // Each branch is a no-op when the desired and current state already agree, so repeated Stop/Start
        // requests cannot queue up duplicate registrations.
        private void EnsureLoopMatchesIsRunning()
        {
            // Disposal forces desired to false, so a disposed provider always takes the drain path
            // and is never re-registered.
            var desired = _started && !_isDisposed && _settings.IsRunning;
            if (desired)
            {
                // Every start rebuilds the actions, so a Start after settings changed picks up the
                // new track and sources on the next tick.
                _rebuildRequested = true;
                _mode = ModeRunning;
                if (!_registered)
                {
                    _registered = true;
                    _scheduler.Register(_tickCallback);
                }
            }
            else if (_registered && _mode == ModeRunning)
            {
                // Only a registered, running loop drains. If it is already Draining or never
                // registered, this is a no-op.
                _mode = ModeDraining;
            }
        }

        private void Tick()
        {
            if (_mode == ModeDraining)
            {
                // _actions is still null if the drain comes before the first Running tick built
                // anything. RunIdleActions then does nothing.
                RunIdleActions(_actions);
                // If Start landed between the first check and this lock, mode is back to ModeRunning and
                // the callback stays registered.
                lock (_gate)
                {
                    if (_mode == ModeDraining)
                    {
                        _mode = ModeStopped;
                        _registered = false;
                        _scheduler.Unregister(_tickCallback);
                    }
                }
                return;
            }

            // Stopped can still be seen here: the scheduler may call a callback from a snapshot
            // taken before Unregister.
            if (_mode != ModeRunning) return;

            // Rebuild runs on the scheduler tick so any background-load wait inside MeterEnvelopeLibrary
            // never blocks the caller that produced the rebuild request.
            if (_rebuildRequested)
            {
                _rebuildRequested = false;
                // This wait runs on the shared loop, so it also delays every other registered
                // device's tick.
                _library.WaitForLoad();
                _actions = new MeterNoiseGeneratorFactory().Create(_device, _randy, _settings, _library);
            }

            // Non-null here: a Running mode always comes with a rebuild request, and the rebuild
            // sets _actions.
            foreach (var action in _actions.Update)
            {
                try { action(); }
                catch (Exception exception)
                {
                    // A single meter action failing must not stop the rest of the tick or bring down
                    // the scheduler thread. Trace and keep going.
                    Trace.WriteLine(exception.ToString());
                }
            }
        }

        private static void RunIdleActions(MeterNoiseActions actions)
        {
            if (actions == null) return;
            foreach (var action in actions.Idle)
            {
                try { action(); }
                catch (Exception exception) { Trace.WriteLine(exception.ToString()); }
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                if (_isDisposed) return;
                _isDisposed = true;
                _settings.PropertyChanged -= OnSettingsChanged;
                // Disposal is final - drain the meters rather than leaving the last reading pinned.
                EnsureLoopMatchesIsRunning();
            }

            GC.SuppressFinalize(this);
        }
    }
}
