using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <remarks>
    /// Read <see cref="GetLevel"/> and <see cref="GetPeak"/> from any thread without taking a lock. This provider evaluates a small
    /// parametric envelope and publishes it as a single immutable value, so readers never see a torn set of components.
    /// </remarks>
    internal sealed class GainSmoothedMeterProvider : IDisposable, ISmoothedMeterLevel
    {
        #region Types and Fields

        // Time constants, milliseconds: a fast attack, a slower release, and a peak hold delay followed by its own release.
        internal const double AttackTimeConstantMs = 20.0;
        /// <summary>
        /// With a 20 ms attack, a step from -60 to 0 reaches about -22.1 after 20 ms (one time
        /// constant, e^-1 of the gap left). Release covers the same share of a fall in 300 ms.
        /// </summary>
        internal const double ReleaseTimeConstantMs = 300.0;
        internal const double PeakHoldReleaseTimeConstantMs = 600.0;
        internal const double PeakHoldDelayMs = 1000.0;

        /// <summary>
        /// Timestamps are Stopwatch ticks. With a Frequency of 10,000,000, one ms is 10,000 ticks.
        /// </summary>
        private static readonly double MsPerTick = 1000.0 / Stopwatch.Frequency;
        private static readonly double TicksPerMs = Stopwatch.Frequency / 1000.0;

        /// <summary>
        /// Every field is readonly. Each meter change publishes a new instance, so a reader sees
        /// one consistent envelope.
        /// </summary>
        private sealed class State
        {
            public readonly double Target;
            public readonly double LevelV0;
            public readonly long LevelT0;
            public readonly double LevelTauMs;
            public readonly double PeakV0;
            public readonly long PeakReleaseStart;

            public State(double target, double levelV0, long levelT0, double levelTauMs, double peakV0, long peakReleaseStart)
            {
                Target = target;
                LevelV0 = levelV0;
                LevelT0 = levelT0;
                LevelTauMs = levelTauMs;
                PeakV0 = peakV0;
                PeakReleaseStart = peakReleaseStart;
            }
        }

        private readonly MeterLevel _meter;
        private readonly Func<long> _clock;
        private State _state;
        private bool _isDisposed;
        #endregion

        #region Constructors and Destructor

        internal GainSmoothedMeterProvider(MeterLevel meter)
            : this(meter, Stopwatch.GetTimestamp)
        {
        }

        internal GainSmoothedMeterProvider(MeterLevel meter, Func<long> clock)
        {
            _meter = meter;
            _clock = clock;
            var contraints = (EntityLegalRange)meter.Contraints;
            var timestamp = clock();
            // Level, target and peak all start at the legal lower bound, so the envelope begins at
            // rest.
            _state = new State(contraints.RealLower, contraints.RealLower, timestamp, ReleaseTimeConstantMs, contraints.RealLower, timestamp);
            meter.PropertyChanged += Meter_PropertyChanged;
        }
        #endregion

        #region Implementations

        public bool IsMetering => true;

        public double GetLevel(long timestamp) => EvalLevel(Volatile.Read(ref _state), timestamp);

        public double GetPeak(long timestamp) => EvalPeak(Volatile.Read(ref _state), timestamp);

        /// <summary>
        /// Raised on each meter change with the level and the held peak at that moment.
        /// </summary>
        public event EventHandler<SmoothedValueChangedEventArgs> Changed;

        public event EventHandler<SmoothedValueChangedEventArgs> PeakHoldChanged;
        #endregion

        #region Methods

        public override string ToString()
        {
            if (_meter == null)
            {
                return "(o, m, l) = > null";
            }

            var format = "[{0}] (o, m, l) = > {1} {2} {3}";
            return string.Format(format, ((IDevice)_meter.Device).DeviceInfo.ToString(), _meter.ObjectNumber, _meter.MethodNumber, _meter.LayerNumber);
        }

        // value(t) = target + (v0 - target) * exp(-(t - t0) / tau), with t converted to milliseconds for the time constant.
        private static double EvalLevel(State s, long t)
        {
            var elapsedMs = (t - s.LevelT0) * MsPerTick;
            // Timestamps at or before the last rebuild return the starting value rather than
            // extrapolating backwards.
            if (elapsedMs <= 0)
            {
                return s.LevelV0;
            }

            return s.Target + (s.LevelV0 - s.Target) * System.Math.Exp(-elapsedMs / s.LevelTauMs);
        }

        private static double EvalPeak(State s, long t)
        {
            // While the hold delay has not expired, the peak stays flat.
            if (t <= s.PeakReleaseStart)
            {
                return s.PeakV0;
            }

            var elapsedMs = (t - s.PeakReleaseStart) * MsPerTick;
            // After the hold, the peak decays toward the current target, not toward the level.
            return s.Target + (s.PeakV0 - s.Target) * System.Math.Exp(-elapsedMs / PeakHoldReleaseTimeConstantMs);
        }

        // Rebuilds the envelope from the meter's current value.
        private void Meter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            double target;
            try
            {
                target = _meter.Value;
            }
            catch
            {
                // Theoretically won't happen, but still...
                return;
            }

            var now = _clock();
            var state = Volatile.Read(ref _state);
            // Starting the new curve from the current evaluated level and peak keeps both
            // continuous, with no jump when the target changes.
            var levelNow = EvalLevel(state, now);
            var peakNow = EvalPeak(state, now);

            // The envelope always heads toward `target`; a rising value uses the attack time constant, a falling one the
            // release time constant.
            var levelTauMs = target > levelNow ? AttackTimeConstantMs : ReleaseTimeConstantMs;

            double peakV0;
            long peakReleaseStart;
            if (target > peakNow)
            {
                // A value reaching past the held peak sets a new one and re-arms the hold delay.
                peakV0 = target;
                // The new peak holds for PeakHoldDelayMs, e.g. 10,000,000 ticks at a Frequency of
                // 10,000,000, before releasing.
                peakReleaseStart = now + (long)(PeakHoldDelayMs * TicksPerMs);
            }
            else
            {
                // Don't overwrite the pending peak release with the current time
                peakV0 = peakNow;
                // A hold still pending keeps its end time. One already releasing restarts its
                // decay from the current peak value at now.
                peakReleaseStart = System.Math.Max(now, state.PeakReleaseStart);
            }

            // Readers see either the old or the new State, never a mix.
            Volatile.Write(ref _state, new State(target, levelNow, now, levelTauMs, peakV0, peakReleaseStart));
            Changed?.Invoke(this, new SmoothedValueChangedEventArgs { Value = levelNow });
            PeakHoldChanged?.Invoke(this, new SmoothedValueChangedEventArgs { Value = peakV0 });
        }
        #endregion

        #region Destructor
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing && _meter != null)
                {
                    _meter.PropertyChanged -= Meter_PropertyChanged;
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
