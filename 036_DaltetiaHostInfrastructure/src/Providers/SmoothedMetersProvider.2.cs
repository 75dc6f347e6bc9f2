/*
 * Caches one smoothed meter per meter-level entity and also indexes each meter by the output DSP
 * or input channel it was fetched for, so it can be found and disposed when hardware goes away.
 * Two shared MasterDecayTimer instances are handed to every real meter, and the interval setters
 * clamp new values and push them to those timers. Physical module add and remove events keep the
 * input index seeded; on removal they dispose that module's input and output meters and drop them
 * from the cache. Route removal does the same for a single output DSP.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.IO;
using Daltetia.Session;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// With the shared creation policy, MEF gives every importer the same instance, so all
    /// consumers share one cache and one pair of timers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISmoothedMetersProvider))]
    internal sealed class SmoothedMetersProvider : IDisposable, ISmoothedMetersProvider
    {
        #region Class Fields

        /// <summary>
        /// Keyed by the MeterLevel entity found in a DSP's values, so repeated fetches for the same
        /// entity return the same meter object.
        /// </summary>
        private readonly ConcurrentDictionary<EntityBase, ISmoothedMeterLevel> _smoothedMeters;
        /// <summary>
        /// Used only to find which meters to dispose and uncache when a route or module is removed.
        /// </summary>
        private readonly ConcurrentDictionary<IOutputDspModel, List<ISmoothedMeterLevel>> _outputDspIndex;
        /// <summary>
        /// Seeded with an empty list for each physical module's input, both for modules present at
        /// construction and for modules added later.
        /// </summary>
        private readonly ConcurrentDictionary<IInputChannel, List<ISmoothedMeterLevel>> _inputDspIndex;
        private int _decayInterval;
        private int _peakHoldDecayInterval;
        private bool _disposed;
        /// <summary>
        /// Both timers are passed to every GainSmoothedMeterGlobalTimersProvider, so one interval
        /// change reaches all of those meters at once.
        /// </summary>
        private readonly MasterDecayTimer _masterDecayTimer;
        private readonly MasterDecayTimer _masterPeakHoldDecayTimer;

        #endregion Class Fields

        #region Constructors

        [ImportingConstructor]
        public SmoothedMetersProvider(DriveModulesObserverProvider modulesObserver)
        {
            // Starting intervals are in milliseconds, because Timer.Change takes milliseconds, and
            // they lie inside the 10 to 500 range that the setters enforce.
            _decayInterval = 70;
            _peakHoldDecayInterval = 70;
            _masterDecayTimer = new MasterDecayTimer(_decayInterval);
            _masterPeakHoldDecayTimer = new MasterDecayTimer(_peakHoldDecayInterval);

            _smoothedMeters = new ConcurrentDictionary<EntityBase, ISmoothedMeterLevel>();
            _outputDspIndex = new ConcurrentDictionary<IOutputDspModel, List<ISmoothedMeterLevel>>();
            _inputDspIndex = new ConcurrentDictionary<IInputChannel, List<ISmoothedMeterLevel>>();

            modulesObserver.Physical.ModuleAdded += Physical_ModuleAdded;
            modulesObserver.Physical.ModuleRemoved += Physical_ModuleRemoved;

            // Modules already active get their RouteRemoved wiring here; modules added later are
            // wired in Physical_ModuleAdded.
            modulesObserver.Physical.ActiveModules.ToList().ForEach(x =>
            {
                x.RouteRemoved += RouteRemoved;
                _inputDspIndex.TryAdd(x.Input, new List<ISmoothedMeterLevel>());
            });
        }

        #endregion Constructors

        #region IGlobalSmoothedMeterSimple

        public int MinDecayInterval
        {
            get
            {
                return 10;
            }
        }

        public int MaxDecayInterval
        {
            get
            {
                return 500;
            }
        }

        public int DecayInterval
        {
            get
            {
                return _decayInterval;
            }
            set
            {
                // The early return compares the raw value with the stored one before clamping. For
                // example, 600 with 500 stored passes this check, clamps to 500, and the timer
                // then ignores the unchanged interval.
                if (value == _decayInterval)
                {
                    return;
                }

                // Clamping examples: 5 becomes 10, 800 becomes 500, and 70 is kept.
                if (value < MinDecayInterval)
                {
                    _decayInterval = MinDecayInterval;
                }
                else if (value > MaxDecayInterval)
                {
                    _decayInterval = MaxDecayInterval;
                }
                else
                {
                    _decayInterval = value;
                }

                _masterDecayTimer.SetDecayInterval(_decayInterval);

                // Only cached meters of this concrete type are given the new interval; ToList
                // takes a snapshot of the values first.
                _smoothedMeters.Values.OfType<GainSmoothedMeterSmoothingSimpleProvider>().ToList().ForEach(i =>
                {
                    i.SetDecayInterval(_decayInterval);
                });
            }
        }

        public int PeakHoldDecayInterval
        {
            get
            {
                return _peakHoldDecayInterval;
            }
            set
            {
                if (value == _peakHoldDecayInterval)
                {
                    return;
                }

                if (value < MinDecayInterval)
                {
                    _peakHoldDecayInterval = MinDecayInterval;
                }
                else if (value > MaxDecayInterval)
                {
                    _peakHoldDecayInterval = MaxDecayInterval;
                }
                else
                {
                    _peakHoldDecayInterval = value;
                }

                // Same clamp-then-propagate sequence as DecayInterval, but it drives the peak-hold
                // timer and the peak decay of the cached meters.
                _masterPeakHoldDecayTimer.SetDecayInterval(_peakHoldDecayInterval);

                _smoothedMeters.Values.OfType<GainSmoothedMeterSmoothingSimpleProvider>().ToList().ForEach(i =>
                {
                    i.SetPeakDecayInterval(_peakHoldDecayInterval);
                });
            }
        }

        #endregion IGlobalSmoothedMeterSimple

        #region Methods

        public ISmoothedMeterLevel FetchGainMeter(IOutputDspModel dsp)
        {
            // Single throws if the DSP holds zero or more than one MeterLevel, so each DSP must
            // carry exactly one.
            var meterEntity = dsp.Values.OfType<MeterLevel>().Single();
            if (_smoothedMeters.TryGetValue(meterEntity, out var r))
            {
                return r;
            }
            else
            {

                // A virtual device gets a dummy meter unless a debugger is attached or the session
                // is in debug mode; physical devices always get a timer-driven meter.
                if (dsp.Device is IVirtualDevice)
                {
                    if (Debugger.IsAttached ||
                        Session.CurrentSessionConfiguration.IsDebugMode)
                    {
                        r = new GainSmoothedMeterGlobalTimersProvider(meterEntity, _masterDecayTimer, _masterPeakHoldDecayTimer);
                    }
                    else
                    {
                        r = new DummyGainSmoothedMeterProvider();
                    }
                }
                else
                {
                    r = new GainSmoothedMeterGlobalTimersProvider(meterEntity, _masterDecayTimer, _masterPeakHoldDecayTimer);
                }



                // If another call cached the same entity between the lookup and this line, TryAdd
                // returns false and this call still returns its own new instance.
                _smoothedMeters.TryAdd(meterEntity, r);

                // Several meters can share one DSP key, so they are appended to a list rather than
                // replacing it.
                if (_outputDspIndex.TryGetValue(dsp, out var meterList))
                {
                    meterList.Add(r);
                }
                else
                {
                    _outputDspIndex.TryAdd(dsp, new List<ISmoothedMeterLevel>(new[] { r }));
                }

                return r;
            }
        }

        public ISmoothedMeterLevel FetchGainMeter(IInputChannel channel)
        {
            // Only channels that are also IInputDspModel carry a meter; any other channel type
            // throws.
            if (!(channel is IInputDspModel dsp))
            {
                throw new InvalidOperationException(TechnicalMessages.MetersNotSupportedExMsg);
            }

            var meterEntity = dsp.Values.OfType<MeterLevel>().Single();
            if (_smoothedMeters.TryGetValue(meterEntity, out var r))
            {
                return r;
            }
            else
            {
                if (channel.Device is IVirtualDevice)
                {
                    if (Debugger.IsAttached ||
                        Session.CurrentSessionConfiguration.IsDebugMode)
                    {
                        r = new GainSmoothedMeterGlobalTimersProvider(meterEntity, _masterDecayTimer, _masterPeakHoldDecayTimer);
                    }
                    else
                    {
                        r = new DummyGainSmoothedMeterProvider();
                    }
                }
                else
                {
                    r = new GainSmoothedMeterGlobalTimersProvider(meterEntity, _masterDecayTimer, _masterPeakHoldDecayTimer);
                }
                _smoothedMeters.TryAdd(meterEntity, r);

                // The channel entry is normally pre-seeded by the constructor or by
                // Physical_ModuleAdded, so the append branch is the usual path.
                if (_inputDspIndex.TryGetValue(channel, out var meterList))
                {
                    meterList.Add(r);
                }
                else
                {
                    _inputDspIndex.TryAdd(channel, new List<ISmoothedMeterLevel>(new[] { r }));
                }

                return r;
            }
        }

        private void RouteRemoved(object sender, OuputDspRemovedEventArgs e)
        {
            if (_outputDspIndex.TryGetValue(e.OutputDsp, out var meters))
            {
                // Meters that do not implement IDisposable are skipped by the null-conditional
                // call but are still removed from the cache.
                meters.ForEach(i =>
                {
                    (i as IDisposable)?.Dispose();
                });
                // RemoveFromCache must run before Clear, because it matches cache entries against
                // this list's contents; clearing first would leave those entries cached.
                RemoveFromCache(meters);
                meters.Clear();
                _outputDspIndex.TryRemove(e.OutputDsp, out var _);
            }
        }

        private void Physical_ModuleRemoved(object sender, DriveModuleRemovedEventArgs e)
        {
            if (_inputDspIndex.TryGetValue(e.Module.Input, out var meters))
            {
                meters.ForEach(i =>
                {
                    (i as IDisposable)?.Dispose();
                });
                RemoveFromCache(meters);
                meters.Clear();
                _inputDspIndex.TryRemove(e.Module.Input, out _);

                // A module's outputs are cleaned up only when its input had an index entry.
                e.Module.Outputs.ToList().ForEach(o =>
                {
                    if (_outputDspIndex.TryGetValue(o, out var oMeters))
                    {
                        oMeters.ForEach(i =>
                        {
                            (i as IDisposable)?.Dispose();
                        });
                        RemoveFromCache(oMeters);
                        oMeters.Clear();
                        _outputDspIndex.TryRemove(o, out var _);
                    }
                });
            }
        }

        private void Physical_ModuleAdded(object sender, DriveModuleAddedEventArgs e)
        {
            _inputDspIndex.TryAdd(e.Module.Input, new List<ISmoothedMeterLevel>());
            // Removing the handler before adding it keeps a single subscription even if the same
            // module is reported as added more than once.
            e.Module.RouteRemoved -= RouteRemoved;
            e.Module.RouteRemoved += RouteRemoved;
        }

        private void RemoveFromCache(List<ISmoothedMeterLevel> meters)
        {
            // Matches cache entries by value, checking each entry against the list, and takes a
            // ToList snapshot before removing the matched keys.
            _smoothedMeters.Where(x => meters.Contains(x.Value)).ToList().ForEach(x =>
            {
                _smoothedMeters.TryRemove(x.Key, out _);
            });
        }

        #endregion Methods

        #region IDisposable

        #region Methods

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }

                // Clears both indexes, disposes every cached meter that supports it, and empties
                // the cache; the _disposed flag turns repeated calls into no-ops. The finalizer
                // path does the same work.
                _outputDspIndex.Clear();
                _inputDspIndex.Clear();
                _smoothedMeters.ToList().ForEach(x =>
                {
                    (x.Value as IDisposable)?.Dispose();
                });
                _smoothedMeters.Clear();
                _disposed = true;
            }
        }

        #endregion Methods

        ~SmoothedMetersProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable
    }

    /// <summary>
    /// Wraps a System.Threading.Timer that raises Tick repeatedly at the decay interval, starting
    /// after a fixed delay; every meter holding this instance shares its ticks.
    /// </summary>
    internal sealed class MasterDecayTimer : IDisposable
    {
        #region Class Fields

        public double MeterValue;
        public double Rate;
        public double MaxLevel;
        private int _decayInterval;
        private bool _isDisposed;
        private readonly Timer _decayTimer;
        /// <summary>
        /// Delay in milliseconds before the first tick, applied again whenever the interval
        /// changes.
        /// </summary>
        private const int _delay = 1000;

        #endregion Class Fields

        #region Events
        /// <summary>
        /// Tick is a settable delegate property rather than an event, so assigning it with =
        /// replaces any handlers already attached, while += combines them.
        /// </summary>
        public EventHandler<EventArgs> Tick { get; set; }

        #endregion Events

        #region Constructors

        public MasterDecayTimer(int decayInterval)
        {
            _decayInterval = decayInterval;
            // A timer built with only a callback does not fire until Change sets its due time and
            // period on the next line.
            _decayTimer = new Timer(Smoother_tick);
            _decayTimer.Change(_delay, _decayInterval);
        }

        #endregion Constructors

        #region Methods

        internal void SetDecayInterval(int decayInterval)
        {
            if (decayInterval == _decayInterval)
            {
                return;
            }

            _decayInterval = decayInterval;
            // Changing the interval restarts the schedule, so ticks pause for the full delay
            // before resuming.
            _decayTimer.Change(_delay, _decayInterval);
        }

        private void Smoother_tick(object state)
        {
            // Runs on a thread-pool thread, so handlers run off the caller's thread and can
            // overlap if one takes longer than the interval.
            Tick?.Invoke(this, EventArgs.Empty);
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // The timer is released only on the explicit Dispose path; this class has no
                    // finalizer, so disposing is always true here.
                    _decayTimer.Dispose();
                }

                _isDisposed = true;
            }
        }

        #endregion Methods

        #region IDisposable

        #region Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Methods

        #endregion IDisposable
    }
}
