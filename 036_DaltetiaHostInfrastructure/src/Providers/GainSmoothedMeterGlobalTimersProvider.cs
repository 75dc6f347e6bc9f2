/*
 * Smooths a raw meter reading into a displayed level and a peak-hold level that change in steps on
 * shared timer ticks. Each meter PropertyChanged reading sets a per-tick rate and the clamp
 * bounds. Each DecayTimer tick moves the displayed level by that rate within the bounds and raises
 * Changed; the peak-hold timer does the same for the peak and raises PeakHoldChanged. A rise
 * reaches the reading in one tick, while a fall moves by a fixed fraction of the gap per tick, and
 * the peak waits out a hold delay first. CheckObserve hooks the meter and both timers only while
 * there are subscribers or polling readers.
 */
using Daltetia.Data;
using Daltetia.IO;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed class GainSmoothedMeterGlobalTimersProvider : IDisposable, ISmoothedMeterLevel
    {
        private readonly MeterLevel _meter;
        private readonly MasterDecayTimer _decayTimer;
        private readonly MasterDecayTimer _peakHoldDecayTimer;
        private bool _isDisposed;
        /// <summary>
        /// Displayed level; starts at the range's lower bound and changes only on decay ticks.
        /// </summary>
        private double _meterValue;
        private double _peakMeterValue;
        /// <summary>
        /// Amount subtracted from the displayed level on each tick: negative after a rise, a
        /// positive fraction of the gap after a fall.
        /// </summary>
        private double _rate;
        private double _peakRate;
        /// <summary>
        /// Upper clamp for the displayed level, set to the latest rising reading.
        /// </summary>
        private double _maxLevel;
        private double _peakMaxLevel;
        /// <summary>
        /// Lower clamp for the displayed level, set to the latest falling reading.
        /// </summary>
        private double _minLevel;
        private double _peakMinLevel;
        private TimeSpan _peakHoldDelay;
        /// <summary>
        /// Measures the time since the last new peak; the peak may start falling only after
        /// _peakHoldDelay has elapsed.
        /// </summary>
        private readonly Stopwatch _peakHold;
        private readonly object _syncObject;
        private EventHandler<SmoothedValueChangedEventArgs> _changed;
        private EventHandler<SmoothedValueChangedEventArgs> _changedPeak;
        private bool _listening;
        /// <summary>
        /// Set by the first GetLevel or GetPeak call and never cleared, so from then on the hooks
        /// stay in place until Dispose.
        /// </summary>
        private bool _polled;

        internal GainSmoothedMeterGlobalTimersProvider(MeterLevel meter, MasterDecayTimer decayTimer, MasterDecayTimer peakHoldDecayTimer)
        {
            this._syncObject = new object();
            this._meter = meter;
            // The meter's constraints must be an EntityLegalRange; any other type throws
            // InvalidCastException here.
            var legalRange = (EntityLegalRange)this._meter.Contraints;
            this._maxLevel = legalRange.RealUpper;
            this._peakMaxLevel = legalRange.RealUpper;
            this._meterValue = legalRange.RealLower;
            this._peakMeterValue = legalRange.RealLower;
            this._minLevel = legalRange.RealLower;
            this._peakMinLevel = legalRange.RealLower;
            // Hold time of one second before a peak may start to fall.
            this._peakHoldDelay = new TimeSpan(0, 0, 0, 1);
            this._decayTimer = decayTimer;
            this._peakHoldDecayTimer = peakHoldDecayTimer;
            this._peakHold = new Stopwatch();
        }
        public override string ToString()
        {
            if (this._meter == null) return "(o, m, l) = > null";
            return string.Format("[{0}] (o, m, l) = > {1} {2} {3}",
                ((IDevice)this._meter.Device).DeviceInfo.ToString(),
                this._meter.ObjectNumber,
                this._meter.MethodNumber,
                this._meter.LayerNumber);
        }
        private void CheckObserve()
        {
            // The minus one discounts the empty placeholder handler added on the first
            // subscription; for example, one real subscriber gives an invocation list of 2 and a
            // count of 1.
            var changedCounter = this._changed == null ? 0 : this._changed.GetInvocationList().Count() - 1;
            var peakChangedCounter = this._changedPeak == null ? 0 : this._changedPeak.GetInvocationList().Count() - 1;

            // The meter and both timers are hooked only while at least one real subscriber exists
            // on either event, and are unhooked when the last one leaves.
            // A reader that polls GetLevel/GetPeak keeps them hooked too, until Dispose.
            bool changed = changedCounter > 0 || peakChangedCounter > 0 || this._polled;
            if (!this._listening && changed)
            {
                this._listening = true;
                this._meter.PropertyChanged += this.Meter_PropertyChanged;
                this._decayTimer.Tick += DecayTimer_Tick;
                this._peakHoldDecayTimer.Tick += PeakHoldDecayTimer_Tick;
            }
            else if (this._listening && !changed)
            {
                this._listening = false;
                this._meter.PropertyChanged -= this.Meter_PropertyChanged;
                this._decayTimer.Tick -= DecayTimer_Tick;
                this._peakHoldDecayTimer.Tick -= PeakHoldDecayTimer_Tick;
            }
        }
        public bool IsMetering => true;

        /// <summary>
        /// The level as the decay ticks left it; the timers advance it, so the timestamp is not needed.
        /// </summary>
        public double GetLevel(long timestamp)
        {
            this.StartPolling();
            return this._meterValue;
        }

        public double GetPeak(long timestamp)
        {
            this.StartPolling();
            return this._peakMeterValue;
        }

        private void StartPolling()
        {
            // Checked before taking the lock so repeated polling costs nothing; after Dispose,
            // polling never hooks the meter again.
            if (this._polled || this._isDisposed) return;
            lock (this._syncObject)
            {
                this._polled = true;
                this.CheckObserve();
            }
        }

        public event EventHandler<SmoothedValueChangedEventArgs> Changed
        {
            add
            {
                lock (this._syncObject)
                {
                    // The empty placeholder stays for the provider's lifetime, which is why
                    // CheckObserve subtracts one.
                    if (this._changed == null)
                    {
                        this._changed += (s, e) => { };
                    }
                    this._changed += value;
                    this.CheckObserve();
                }
            }
            remove
            {
                lock (this._syncObject)
                {
                    // Removing from an event that never had a subscriber does nothing; once the
                    // last real handler leaves, only the placeholder remains and CheckObserve
                    // unhooks.
                    if (this._changed == null) return;
                    if (this._changed != null)
                    {
                        this._changed -= value;
                        this.CheckObserve();
                    }
                }
            }
        }

        public event EventHandler<SmoothedValueChangedEventArgs> PeakHoldChanged
        {
            add
            {
                lock (this._syncObject)
                {
                    if (this._changedPeak == null)
                    {
                        this._changedPeak += (s, e) => { };
                    }
                    this._changedPeak += value;
                    this.CheckObserve();
                }
            }
            remove
            {
                lock (this._syncObject)
                {
                    if (this._changedPeak == null) return;
                    if (this._changedPeak != null)
                    {
                        this._changedPeak -= value;
                        this.CheckObserve();
                    }
                }
            }
        }

        /// <summary>
        /// Start without Reset resumes the stopwatch from its stored elapsed time rather than from
        /// zero.
        /// </summary>
        internal void ResetPeakDecay()
        {
            this._peakHold.Start();
        }

        private void Meter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            double value;
            // If the reading cannot be read, this update is skipped and the previous rates and
            // bounds stay in effect.
            try
            {
                value = this._meter.Value;
            }
            catch { return; }
            // A positive delta means the displayed level is above the reading, so the level must
            // fall; a negative delta means it must rise.
            double delta = this._meterValue - value;
            double peakDelta = this._peakMeterValue - value;
            var deltaSign = System.Math.Sign(delta);
            var peakDeltaSign = System.Math.Sign(peakDelta);
            switch (deltaSign)
            {
                // Rise: subtracting the negative delta on the next tick lands exactly on the
                // reading, and _maxLevel caps it there.
                case -1:
                    this._maxLevel = value;
                    this._rate = delta;
                    break;
                case 1:
                    // Example: displayed -10, reading -30 gives a rate of 4 per tick. The step
                    // stays fixed until the next reading, and the bar stops at the reading.
                    this._rate = delta * 0.2;
                    this._minLevel = value;
                    break;
                case 0:
                default:
                    break;

            }
            switch (peakDeltaSign)
            {
                case -1:
                    // A new peak restarts the hold period from zero.
                    this._peakHold.Reset();
                    this._peakHold.Start();
                    this._peakMaxLevel = value;
                    this._peakRate = peakDelta;
                    return;
                case 1:
                    // During the hold, lower readings leave the peak alone. Afterwards the peak
                    // falls by 5 percent of the gap per tick, for example peak -10 and reading -30
                    // give a step of 1. Stopping the stopwatch keeps Elapsed past the delay, so
                    // later falling readings recompute the rate at once.
                    if (this._peakHold.Elapsed >= this._peakHoldDelay)
                    {
                        this._peakRate = peakDelta * 0.05;
                        this._peakMinLevel = value;
                        this._peakHold.Stop();
                    }
                    return;
                case 0:
                default:
                    return;
            }
        }
        private void DecayTimer_Tick(object sender, EventArgs e)
        {
            // Subtracting a negative rate raises the level, and subtracting a positive rate lowers
            // it.
            double tick = this._meterValue - this._rate;
            // The bar never exceeds the last risen level nor drops below the last falling reading.
            this._meterValue = tick > this._maxLevel ? this._maxLevel : (tick < this._minLevel ? this._minLevel : tick);
            // Raised on every tick, even when the clamped value has not changed.
            this._changed?.Invoke(this, new SmoothedValueChangedEventArgs() { Value = this._meterValue });
        }
        private void PeakHoldDecayTimer_Tick(object sender, EventArgs e)
        {
            double tick = this._peakMeterValue - this._peakRate;
            this._peakMeterValue = tick > this._peakMaxLevel ? this._peakMaxLevel : (tick < this._peakMinLevel ? this._peakMinLevel : tick);
            this._changedPeak?.Invoke(this, new SmoothedValueChangedEventArgs() { Value = this._peakMeterValue });
        }
        /// <summary>
        /// Unhooks the meter and both timers regardless of _listening; removing a handler that was
        /// never added has no effect.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    if (this._meter != null)
                    {
                        this._meter.PropertyChanged -= Meter_PropertyChanged;
                    }
                    if (this._decayTimer != null)
                    {
                        this._decayTimer.Tick -= DecayTimer_Tick;
                    }
                    if (this._peakHoldDecayTimer != null)
                    {
                        this._peakHoldDecayTimer.Tick -= PeakHoldDecayTimer_Tick;
                    }
                }
                this._isDisposed = true;
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
