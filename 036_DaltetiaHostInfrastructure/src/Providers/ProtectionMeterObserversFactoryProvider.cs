/*
 * Creates observers that watch a protection meter entity and tell subscribers whether protection
 * is acting. Create picks a calculator by the subject's type and the device architecture; the
 * calculator reads the entity's value, decides whether it is active and turns it into a ratio.
 * Each observer listens to the subject's PropertyChanged only while it has at least one Active or
 * Inactive handler, and it re-evaluates the calculator on every change. It raises Active when the
 * ratio moves or protection resumes, and Inactive once per transition to inactive, while Emit
 * reports the current state on demand without that filtering.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Daltetia.Branding;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(IProtectionMeterObserversFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ProtectionMeterObserversFactoryProvider : IProtectionMeterObserversFactory
    {
        #region Interface and Implementations
        internal sealed class ProtectionObserver : IProtectionMeterObserver, IDisposable
        {
            private bool _isDisposed;
            #region Previously Emitted Data
            // Store the previous ratio that the active event fired with.
            private double _prevRatio;

            // Keeps track of when the gain is unset to know if we should notify the subscriber.
            private bool _wasPrevInactive;
            #endregion

            private readonly IProtectionMeterActivationCalculator _calculator;


            #region Synchronization
            private readonly object _padlock;
            #endregion

            internal ProtectionObserver(IProtectionMeterActivationCalculator calculator)
            {
                _calculator = calculator;
                _padlock = new object();
                // Starting at double.MinValue, which no ratio ever equals, makes the first
                // triggered change always raise Active; _wasPrevInactive starts false, so the
                // first inactive change raises Inactive.
                _prevRatio = double.MinValue;
            }

            #region Publisher/Subscriber Implementations
            /// <summary>
            /// True while either event has a handler; the add and remove accessors use it to attach
            /// to the subject only once and to detach when the last handler leaves.
            /// </summary>
            private bool IsSubcribedTo =>
                (_inactive != null && _inactive.GetInvocationList().Length > 0)
                || (_active != null && _active.GetInvocationList().Length > 0);
            #endregion

            #region Subscriber: Inactive
            private event EventHandler<EventArgs> _inactive;
            public event EventHandler<EventArgs> Inactive
            {
                add
                {
                    // Checking, adding and attaching happen under one lock, so two concurrent
                    // subscribers cannot both see zero handlers and attach the subject handler
                    // twice.
                    lock (_padlock)
                    {
                        var wasUnsubscribed = !IsSubcribedTo;
                        _inactive += value;
                        if (wasUnsubscribed)
                        {
                            _calculator.Subject.PropertyChanged += SubjectOnPropertyChanged;
                        }
                    }
                }
                remove
                {
                    lock (_padlock)
                    {
                        // Removal happens before the check, so dropping the last handler of one
                        // event detaches from the subject only when the other event also has none.
                        _inactive -= value;
                        if (!IsSubcribedTo)
                        {
                            _calculator.Subject.PropertyChanged -= SubjectOnPropertyChanged;
                        }
                    }
                }
            }
            #endregion

            #region Subscriber: Active
            private event EventHandler<ActiveProtectionChangedEventArgs> _active;
            public event EventHandler<ActiveProtectionChangedEventArgs> Active
            {
                add
                {
                    lock (_padlock)
                    {
                        var wasUnsubscribed = !IsSubcribedTo;
                        _active += value;
                        if (wasUnsubscribed)
                        {
                            _calculator.Subject.PropertyChanged += SubjectOnPropertyChanged;
                        }
                    }
                }
                remove
                {
                    lock (_padlock)
                    {
                        _active -= value;
                        if (!IsSubcribedTo)
                        {
                            _calculator.Subject.PropertyChanged -= SubjectOnPropertyChanged;
                        }
                    }
                }
            }
            #endregion

            /// <summary>
            /// Raises the current state unconditionally, bypassing the change filter, and records
            /// that state so later property changes are filtered against what was just sent; it
            /// does not take the lock.
            /// </summary>
            public void Emit()
            {
                if (_calculator.IsTriggered())
                {
                    _wasPrevInactive = false;
                    _prevRatio = _calculator.Ratio;
                    _active?.Invoke(this, new ActiveProtectionChangedEventArgs(_calculator.Ratio, _calculator.MeterLevel));
                }
                else
                {
                    _wasPrevInactive = true;
                    _inactive?.Invoke(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Trace: a ratio of 0.25 raises Active, and a later change still at 0.25 raises
            /// nothing. A move to 0.3 raises Active, going inactive raises Inactive once, and
            /// further inactive changes are silent. Returning to 0.3 raises Active even though the
            /// ratio is unchanged, because _wasPrevInactive is set.
            /// </summary>
            private void SubjectOnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (_calculator.IsTriggered())
                {
                    if (_calculator.Ratio != _prevRatio || _wasPrevInactive)
                    {
                        _wasPrevInactive = false;
                        _prevRatio = _calculator.Ratio;
                        _active?.Invoke(this, new ActiveProtectionChangedEventArgs(_calculator.Ratio, _calculator.MeterLevel));
                    }
                }
                else
                {
                    // If it's the first PropertyChanged notification that's negative then we should notify of the InActive state.
                    // If successive PropertyChanged notifications reports negative then Inactive should not be notified
                    if (!_wasPrevInactive)
                    {
                        _wasPrevInactive = true;
                        _inactive?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            #region Destructor
            /// <summary>
            /// Detaches from the subject whatever the subscriber count, while handlers already
            /// added to Active or Inactive stay on this object; a second call does nothing.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        _calculator.Subject.PropertyChanged -= SubjectOnPropertyChanged;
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
        #endregion

        #region Calculator Interface and Implementations
        /// <summary>
        /// Ratio, MeterLevel and IsActive describe the last IsTriggered call, so callers invoke
        /// IsTriggered first and read them afterwards, as the observer does.
        /// </summary>
        internal interface IProtectionMeterActivationCalculator
        {
            EntityBase Subject { get; }

            bool IsActive { get; }

            double Ratio { get; }

            double MeterLevel { get; }

            bool IsTriggered();
        }

        private abstract class ProtectionCalculatorBase<T> : IProtectionMeterActivationCalculator
            where T : EntityBase
        {

            private readonly Func<T, double> _getValueFunction;
            private readonly T _subject;

            protected ProtectionCalculatorBase(T subject, Func<T, double> getValueFunction)
            {
                _subject = subject;
                _getValueFunction = getValueFunction;
            }

            public EntityBase Subject => _subject;

            public bool IsActive { get; private set; }

            public double Ratio { get; private set; }

            public double MeterLevel { get; private set; }

            /// <summary>
            /// Reads the entity value once and caches level, activity and ratio together; the ratio
            /// is 0 when the level is inactive.
            /// </summary>
            public bool IsTriggered()
            {
                MeterLevel = _getValueFunction(_subject);
                IsActive = IsLevelActive(MeterLevel);
                Ratio = IsActive ? CalculateRatio(MeterLevel) : default(double);
                return IsActive;
            }

            protected abstract bool IsLevelActive(double meterLevel);

            protected abstract double CalculateRatio(double meterLevel);
        }

        private sealed class DecibelCalculator<T> : ProtectionCalculatorBase<T>
            where T : EntityBase
        {
            /// <summary>
            /// Gain reduction counts as active only strictly below this point, so 0 or -0.001 is
            /// inactive and -0.01 is active.
            /// </summary>
            private const double DB_ZERO_POINT = -0.0025;
            private readonly double _range;

            public DecibelCalculator(T subject, double range, Func<T, double> getValueFunction)
                : base(subject, getValueFunction)
            {
                _range = range;
            }

            protected override bool IsLevelActive(double meterLevel) => meterLevel < DB_ZERO_POINT;

            /// <summary>
            /// The level as a share of the range, rounded to four places: with a range of -24 and a
            /// level of -6, the ratio is 0.25.
            /// </summary>
            protected override double CalculateRatio(double meterLevel) => System.Math.Round(System.Math.Abs(meterLevel / _range), 4);
        }

        private sealed class BooleanCalculator<T> : ProtectionCalculatorBase<T>
            where T : EntityBase
        {
            public BooleanCalculator(T subject, Func<T, double> getValueFunction)
                : base(subject, getValueFunction)
            {
            }

            /// <summary>
            /// Any nonzero value is active and the ratio is always 1, so Active fires when
            /// protection switches on and then stays quiet until protection ends.
            /// </summary>
            protected override bool IsLevelActive(double meterLevel) => meterLevel != default(double);

            protected override double CalculateRatio(double meterLevel) => 1;
        }
        #endregion

        /// <summary>
        /// Checks the subject's runtime type in order and casts through object, because T is only
        /// known to derive from EntityBase. The range comes from the constraints, which must be an
        /// EntityLegalRange, and an unmatched type throws NotSupportedException.
        /// </summary>
        public IProtectionMeterObserver Create<T>(T subject, DeviceArchitecture architecture)
            where T : EntityBase
        {
            if (subject is AmpProtectionGainReduction)
            {
                var range = ((EntityLegalRange)subject.Contraints).RealLower;
                var calculator = new DecibelCalculator<AmpProtectionGainReduction>(
                    (AmpProtectionGainReduction)(object)subject,
                    range,
                    s => s.Value);

                return new ProtectionObserver(calculator);
            }

            if (subject is LimitThermalGainReduction)
            {
                return CreateLimiterObserver((LimitThermalGainReduction)(object)subject, architecture, s => s.Value
                );
            }

            if (subject is LimitExcursionGainReduction)
            {
                return CreateLimiterObserver((LimitExcursionGainReduction)(object)subject, architecture, s => s.Value
                );
            }

            if (subject is DriverProtect)
            {
                var range = ((EntityLegalRange)subject.Contraints).RealLower;
                var calculator = new DecibelCalculator<DriverProtect>(
                    (DriverProtect)(object)subject,
                    range,
                    s => s.Value);

                return new ProtectionObserver(calculator);
            }

            throw new NotSupportedException("Protection Meter Observer for type " + typeof(T).FullName + " is not supported");
        }

        /// <summary>
        /// On other architectures, limiter gain reductions use the upper bound of their range as
        /// the scale, unlike the lower bound used for amp and driver protection.
        /// </summary>
        private static IProtectionMeterObserver CreateLimiterObserver<T>(T meter, DeviceArchitecture architecture, Func<T, double> getValue)
            where T : EntityBase
        {
            // On C02Bc7Series (040's Asc, whose output views show the limiters), limiter values
            // are treated as on/off instead of scaled.
            if (architecture == DeviceArchitecture.Asc)
            {
                var calculator = new BooleanCalculator<T>(meter, getValue);
                return new ProtectionObserver(calculator);
            }
            else
            {
                var range = ((EntityLegalRange)meter.Contraints).RealUpper;
                var calculator = new DecibelCalculator<T>(meter, range, getValue);
                return new ProtectionObserver(calculator);
            }
        }
    }
}
