/*
 * Builds protection meter observers that turn an entity's gain-reduction or protect value into
 * active and inactive notifications. Create uses the subject's runtime type to choose which bound
 * of its legal range serves as the full-scale value, and wraps a decibel calculator in a
 * ProtectionObserver. The observer hooks the subject's PropertyChanged only while its Active or
 * Inactive event has handlers. It recomputes through the calculator on each change and raises an
 * event only when the state or the ratio moves, while Emit pushes the current state on demand.
 * Being NonShared, each import receives its own factory.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(IProtectionMeterObserversFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ProtectionMeterObserversFactoryProvider : IProtectionMeterObserversFactory
    {
        public IProtectionMeterObserver Create<T>(T subject)
            where T : EntityBase
        {
            // Each branch tests the runtime type, so T can be EntityBase itself and still match.
            // Amp protection and driver protect divide by the lower bound, the two limit types by
            // the upper bound.
            if (subject is AmpProtectionGainReduction gr)
            {
                // This is a direct cast, so a Contraints object of another type throws
                // InvalidCastException instead of falling through to the next branch.
                var range = ((EntityLegalRange)subject.Contraints).RealLower;
                var calculator = new DecibelCalculator<AmpProtectionGainReduction>(gr, range, s => s.Value);
                var observer = new ProtectionObserver(calculator);
                return observer;
            }
            if (subject is LimitThermalGainReduction limitThermal)
            {
                var range = ((EntityLegalRange)subject.Contraints).RealUpper;
                var calculator = new DecibelCalculator<LimitThermalGainReduction>(limitThermal, range, s => s.Value);
                var observer = new ProtectionObserver(calculator);
                return observer;
            }
            if (subject is LimitExcursionGainReduction limitExcursion)
            {
                var range = ((EntityLegalRange)subject.Contraints).RealUpper;
                var calculator = new DecibelCalculator<LimitExcursionGainReduction>(limitExcursion, range, s => s.Value);
                var observer = new ProtectionObserver(calculator);
                return observer;
            }
            if (subject is DriverProtect driverProtect)
            {
                var range = ((EntityLegalRange)subject.Contraints).RealLower;
                var calculator = new DecibelCalculator<DriverProtect>(driverProtect, range, s => s.Value);
                var observer = new ProtectionObserver(calculator);
                return observer;
            }
            // The message uses the static type argument T, which can be a base type rather than
            // the subject's runtime type.
            throw new NotSupportedException($"Protection Meter Observer for type {typeof(T).FullName} is not supported");
        }

        /// <summary>
        /// Reads the subject's value through the supplied delegate and expresses it as a fraction
        /// of the chosen range bound.
        /// </summary>
        private sealed class DecibelCalculator<T> : IProtectionMeterActivationCalculator
            where T : EntityBase
        {
            /// <summary>
            /// Readings at or above this threshold count as inactive, so values just below zero do
            /// not trigger the meter.
            /// </summary>
            private const double DB_ZERO_POINT = -0.0025;
            private readonly double _range;
            private readonly Func<T, double> _getValueFunction;
            private readonly T _subject;

            public DecibelCalculator(T subject, double range, Func<T, double> getValueFunction)
            {
                _subject = subject;
                _range = range;
                _getValueFunction = getValueFunction;
            }

            public EntityBase Subject => _subject;
            public bool IsActive { get; private set; }
            public double Ratio { get; private set; }
            public double MeterLevel { get; private set; }

            /// <summary>
            /// Recomputes and stores MeterLevel, IsActive and Ratio on every call, so callers must
            /// call this before reading those properties. For example, a level of -3 with a range
            /// of -12 gives a ratio of |-3 / -12| = 0.25. A level of -0.001 is inactive and gives a
            /// ratio of 0.
            /// </summary>
            public bool IsTriggered()
            {
                MeterLevel = _getValueFunction(_subject);
                IsActive = MeterLevel < DB_ZERO_POINT;
                if (IsActive)
                {
                    //ratio is range from 0 to 1
                    Ratio = Math.Round(Math.Abs(MeterLevel / _range), 4);
                }
                else
                {
                    Ratio = 0;
                }

                return IsActive;
            }
        }

        /// <summary>
        /// Turns property changes on one subject into deduplicated Active and Inactive events.
        /// </summary>
        internal sealed class ProtectionObserver : IProtectionMeterObserver, IDisposable
        {
            private bool _isDisposed;
            /// <summary>
            /// Starts at double.MinValue, which no computed ratio can equal (ratios are absolute
            /// values), so the first active reading is always reported.
            /// </summary>
            private double _prevRatio;
            /// <summary>
            /// Starts false, so the first inactive reading after subscribing raises Inactive once.
            /// </summary>
            private bool _wasPrevInactive;
            private readonly IProtectionMeterActivationCalculator _calculator;
            private readonly object _padlock;

            internal ProtectionObserver(IProtectionMeterActivationCalculator calculator)
            {
                _calculator = calculator;
                _padlock = new object();
                _prevRatio = double.MinValue;
            }

            /// <summary>
            /// True while either public event has at least one handler. This decides when the
            /// subject's PropertyChanged stays hooked.
            /// </summary>
            private bool IsSubcribedTo
            {
                get
                {
                    var hasInactiveSubscribers = _inactive != null && _inactive.GetInvocationList().Length != 0;
                    var hasActiveSubscribers = _active != null && _active.GetInvocationList().Length != 0;
                    return hasInactiveSubscribers || hasActiveSubscribers;
                }
            }

            private event EventHandler<EventArgs> _inactive;
            public event EventHandler<EventArgs> Inactive
            {
                add
                {
                    lock(_padlock)
                    {
                        // True when no handler of either event existed before this add. The
                        // subject's PropertyChanged is therefore hooked once for the first handler
                        // of either event, not once per handler.
                        var wasSubscribed = !IsSubcribedTo;
                        _inactive += value;
                        if (wasSubscribed)
                        {
                            _calculator.Subject.PropertyChanged += SubjectOnPropertyChanged;
                        }
                    }
                }
                remove
                {
                    lock (_padlock)
                    {
                        _inactive -= value;
                        // Unhooks from the subject only after the last handler of both events is
                        // gone.
                        if (!IsSubcribedTo)
                        {
                            _calculator.Subject.PropertyChanged -= SubjectOnPropertyChanged;
                        }
                    }
                }
            }

            private event EventHandler<ActiveProtectionChangedEventArgs> _active;
            public event EventHandler<ActiveProtectionChangedEventArgs> Active
            {
                add
                {
                    lock (_padlock)
                    {
                        var wasSubscribed = !IsSubcribedTo;
                        _active += value;
                        if (wasSubscribed)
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

            /// <summary>
            /// Raises the current state unconditionally, without comparing against the previous
            /// one. It still updates the tracking fields, so later property changes are
            /// deduplicated against what was just emitted.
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
            /// Suppresses repeats. Ratios of 0.25 then 0.25 raise Active once. A following inactive
            /// reading raises Inactive once, and a later 0.25 raises Active again because
            /// _wasPrevInactive is set.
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
                    if (!_wasPrevInactive)
                    {
                        _wasPrevInactive = true;
                        _inactive?.Invoke(this, EventArgs.Empty);
                    }
                    
                }
            }

            /// <summary>
            /// Unhooks from the subject whether or not handlers remain, and the flag makes repeated
            /// calls do nothing.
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

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// IsTriggered performs the computation, and the properties report the result of the latest
        /// call.
        /// </summary>
        internal interface IProtectionMeterActivationCalculator
        {
            EntityBase Subject { get; }
            bool IsActive { get; }
            double Ratio { get; }
            double MeterLevel { get; }
            bool IsTriggered();
        }
    }
}
