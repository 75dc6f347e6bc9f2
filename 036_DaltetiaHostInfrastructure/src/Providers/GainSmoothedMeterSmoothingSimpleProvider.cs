using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Graphing.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Supports MeterLevelViewModel, for level smoothing
    /// </summary>
    [Obsolete("Use GainSmoothedMeterGlobalTimersProvider instead")]
    internal sealed class GainSmoothedMeterSmoothingSimpleProvider : IDisposable, ISmoothedMeterLevel
    {
        MeterLevel _meter;
        Timer _decayTimer;
        Timer _peakHoldDecayTimer;
        int _decayInterval;
        int _peakHoldDecayInterval;
        bool _isDisposed;

        double _meterValue;
        double _peakMeterValue;
        double _rate;
        double _peakRate;
        double _maxLevel;
        double _peakMaxLevel;
        double _minLevel;
        double _peakMinLevel;
        TimeSpan _delay;
        TimeSpan _peakHoldDelay;
        TimeSpan _decayPeriod;
        TimeSpan _peakHoldDecayPeriod;
        readonly Stopwatch _peakHold;

        EventHandler<SmoothedValueChangedEventArgs> _changed;
        EventHandler<SmoothedValueChangedEventArgs> _changedPeak;

        /// <summary>
        /// The current value of the smoothed meter level
        /// </summary>
        public event EventHandler<SmoothedValueChangedEventArgs> Changed
        {
            add
            {
                lock (this._syncObject)
                {
                    this._changed += value;
                }
            }
            remove
            {
                lock (this._syncObject)
                {
                    // Removing a null handler is ignored.
                    if (value == null) return;
                    if (this._changed != null)
                    {
                        this._changed -= value;
                    }
                }
            }
        }

        /// <summary>
        /// The current value of the smoothed peak level
        /// </summary>
        public event EventHandler<SmoothedValueChangedEventArgs> PeakHoldChanged
        {
            add
            {
                // The peak event has its own lock, so subscribing to one event never waits on the
                // other.
                lock (this._peakHoldSyncObject)
                {
                    this._changedPeak += value;
                }
            }
            remove
            {
                lock (this._peakHoldSyncObject)
                {
                    if (value == null) return;
                    if (this._changedPeak != null)
                    {
                        this._changedPeak -= value;
                    }
                }
            }
        }
        object _syncObject;
        object _peakHoldSyncObject;

        /// <summary>
        /// Metering between Start and the last requestor's Stop.
        /// </summary>
        public bool IsMetering => Volatile.Read(ref this._observationState) != IDLE;

        /// <summary>
        /// The level as the decay timer left it; the timer advances it, so the timestamp is not needed.
        /// </summary>
        public double GetLevel(long timestamp) => this._meterValue;

        public double GetPeak(long timestamp) => this._peakMeterValue;

        internal void SetDecayInterval(int decayInterval)
        {
            //Skip if the period value does not change
            if (decayInterval == this._decayInterval) return;

            this._decayInterval = decayInterval;
            this._decayPeriod = new TimeSpan(0, 0, 0, 0, this._decayInterval);
            //If this is not observing, return immediately (no recalculation of all over again)
            if (Interlocked.CompareExchange(ref this._observationState, CONFIGURING, OBSERVING) == OBSERVING)
            {
                //Change the value
                TimeSpan period = new TimeSpan(0, 0, 0, 0, this._decayInterval);
                // The first tick after a change again waits _delay (1 s), as in Start.
                this._decayTimer.Change(this._delay, period);
                this._decayPeriod = period;
                Interlocked.Exchange(ref this._observationState, OBSERVING);
            }
        }

        internal void SetPeakDecayInterval(int decayInterval)
        {
            //Skip if the period value does not change
            if (decayInterval == this._peakHoldDecayInterval) return;

            this._peakHoldDecayInterval = decayInterval;
            this._peakHoldDecayPeriod = new TimeSpan(0, 0, 0, 0, this._peakHoldDecayInterval);
            //If this is not observing, return immediately (no recalculation of all over again)
            if (Interlocked.CompareExchange(ref this._observationState, CONFIGURING, OBSERVING) == OBSERVING)
            {
                //Change the value
                TimeSpan period = new TimeSpan(0, 0, 0, 0, this._peakHoldDecayInterval);
                // The first peak tick after a change waits _peakHoldDelay, as in Start.
                this._peakHoldDecayTimer.Change(this._peakHoldDelay, period);
                this._peakHoldDecayPeriod = period;
                // Start does not reset the stopwatch; a stopped one resumes with its elapsed time.
                this._peakHold.Start();
                Interlocked.Exchange(ref this._observationState, OBSERVING);
            }
        }
        /*For observation mode*/
        const int IDLE = 0;
        const int OBSERVING = 1;
        /// <summary>
        /// While one interval change holds CONFIGURING, a concurrent call finds it not OBSERVING
        /// and only stores its interval.
        /// </summary>
        const int CONFIGURING = OBSERVING + 1;

        int _observationState;
        object _criticalSection;
        //For multi-threaded access
        //Helps to guard the instance from multiple clients-requestors
        List<object> _requestors;



        public void Start(object requestor)
        {
            //If this is already observing, return immediately
            if (Interlocked.CompareExchange(ref this._observationState, OBSERVING, OBSERVING) == OBSERVING)
            {
                if (!this._requestors.Contains(requestor)) this._requestors.Add(requestor);
                return;
            }

            //If the requestor has already requested, return immediately
            if (this._requestors.Contains(requestor))
            {
                return;
            }
            this._requestors.Add(requestor);

            lock (this._criticalSection)
            {
                //Return if it's already disposed
                if (this._isDisposed) return;

                this._meter.PropertyChanged += new PropertyChangedEventHandler(Meter_PropertyChanged);
                this._decayTimer.Change(this._delay, this._decayPeriod);
                this._peakHoldDecayTimer.Change(this._peakHoldDelay, this._peakHoldDecayPeriod);
                Interlocked.Exchange(ref this._observationState, OBSERVING);
                this._peakHold.Start();
            }
        }

        public void Stop(object requestor)
        {
            //If this is idle, return immediately
            if (Interlocked.CompareExchange(ref this._observationState, IDLE, IDLE) == IDLE)
            {
                return;
            }

            if (Interlocked.CompareExchange(ref this._observationState, OBSERVING, OBSERVING) == OBSERVING ||
                Interlocked.CompareExchange(ref this._observationState, CONFIGURING, CONFIGURING) == CONFIGURING)
            {
                //Try to remove the requestor
                //If the requestor is not yet added to the collection, to not attempt to remove it
                if (this._requestors.Contains(requestor)) this._requestors.Remove(requestor);

                //If there are still other requestors, do not attempt to exit monitoring
                //The process must be owned by the last requestor, and only this requestor, in order to proceed
                if (this._requestors.Any()) return;

                lock (this._criticalSection)
                {
                    //Exit if it has already been disposed of
                    if (this._isDisposed) return;

                    this._meter.PropertyChanged -= Meter_PropertyChanged;
                    this._decayTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this._peakHoldDecayTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    Interlocked.Exchange(ref this._observationState, IDLE);
                    this._peakHold.Stop();
                }
            }

        }


        private void Meter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            double meterValue = this._meter.Value;

            //Reverse the values(for dB)
            double diff = this._meterValue - meterValue, diffPeak = this._peakMeterValue - meterValue;
            int sign = System.Math.Sign(diff), signPeak = System.Math.Sign(diffPeak);
            // An unchanged reading (sign 0) keeps the previous rate.
            switch (sign)
            {
                // Rising reading: the rate becomes the negative gap, so the next tick lands
                // exactly on the new value, and the cap moves up to it so the tick cannot
                // overshoot.
                case -1:
                    //ダウン
                    this._maxLevel = meterValue;
                    this._rate = diff;
                    break;
                case 1:
                    // Falling reading: each tick lowers the display by a fixed fifth of the gap
                    // measured now, until the next reading recomputes it. From -10 down to -30 the
                    // gap is 20, so the display drops 4 per tick, never below the reading.
                    this._minLevel = meterValue;
                    this._rate = diff * 0.2;
                    break;
            }

            switch (signPeak)
            {
                case -1:
                    
                    // A new peak restarts the hold time from zero.
                    this._peakHold.Reset();
                    this._peakHold.Start();

                    this._peakMaxLevel = meterValue;
                    this._peakRate = diffPeak;
                    break;
                case 1:
                    // Until the hold time passes, the rate left from the last rise is negative and
                    // the tick clamps at _peakMaxLevel, so the peak stays put.
                    if (this._peakHold.Elapsed >= this._peakHoldDelay)
                    {
                        // Once the hold has run out, the peak falls by 5% of the gap per tick;
                        // from -6 down to -26 that is 1 per tick. Stopping the watch leaves
                        // Elapsed at or past the hold time, so later falls get a new rate at once.
                        this._peakMinLevel = meterValue;
                        this._peakRate = diffPeak * 0.05;
                        this._peakHold.Stop();
                    }
                    break;
            }
        }

        private void Smoother_tick(object state)
        {
            double meterValue = this._meterValue - this._rate;
            if (meterValue < this._minLevel) meterValue = this._minLevel;
            this._meterValue = (meterValue > this._maxLevel) ? this._maxLevel : meterValue;
            // Timer callbacks run on thread-pool threads, so listeners receive values off the UI
            // thread.
            this._changed?.Invoke(this, new SmoothedValueChangedEventArgs { Value = this._meterValue });

        }

        private void Peak_smoother_tick(object state)
        {
            double meterValue = this._peakMeterValue - this._peakRate;
            if (meterValue < this._peakMinLevel) meterValue = this._peakMinLevel;
            this._peakMeterValue = (meterValue > this._peakMaxLevel) ? this._peakMaxLevel : meterValue;
            this._changedPeak?.Invoke(this, new SmoothedValueChangedEventArgs { Value = this._peakMeterValue });
        }

        internal GainSmoothedMeterSmoothingSimpleProvider(MeterLevel meter, int decayInterval, int peakHoldDecayInterval)
        {

            this._observationState = IDLE;
            this._syncObject = new object();
            this._peakHoldSyncObject = new object();
            this._criticalSection = new object();
            this._requestors = new List<object>();

            this._meter = meter;
            // Throws InvalidCastException if Contraints is not an EntityLegalRange. Both displays
            // start at the lower bound and both caps at the upper, so any first reading above the
            // lower bound is handled as a rise.
            EntityLegalRange constraints = (EntityLegalRange)meter.Contraints;
            this._maxLevel = constraints.RealUpper;
            this._peakMaxLevel = constraints.RealUpper;
            this._meterValue = constraints.RealLower;
            this._peakMeterValue = constraints.RealLower;
            this._minLevel = constraints.RealLower;
            this._peakMinLevel = constraints.RealLower;
            this._decayInterval = decayInterval;
            this._peakHoldDecayInterval = peakHoldDecayInterval;
            this._delay = new TimeSpan(0, 0, 0, 1);
            // Used both as the first-tick delay of the peak timer and as the hold time before a
            // peak starts falling.
            this._peakHoldDelay = new TimeSpan(0, 0, 0, 1);
            this._decayPeriod = new TimeSpan(0, 0, 0, 0, this._decayInterval);
            this._peakHoldDecayPeriod = new TimeSpan(0, 0, 0, 0, this._peakHoldDecayInterval);

            // Both timers are created stopped; Start enables them.
            this._decayTimer = new Timer(this.Smoother_tick, null, Timeout.Infinite, Timeout.Infinite);
            this._peakHoldDecayTimer = new Timer(this.Peak_smoother_tick, null, Timeout.Infinite, Timeout.Infinite);
            this._peakHold = new Stopwatch();
        }




        void Dispose(bool disposing)
        {

            if (!this._isDisposed)
            {
                //Lock for safety
                lock (this._criticalSection)
                {
                }


                if (disposing)
                {
                    if (this._meter != null)
                    {
                        this._meter.PropertyChanged -= Meter_PropertyChanged;

                        this._meter = null;
                    }

                    this._decayTimer?.Dispose();
                    this._peakHoldDecayTimer?.Dispose();

                    this._decayTimer = null;
                    this._peakHoldDecayTimer = null;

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
