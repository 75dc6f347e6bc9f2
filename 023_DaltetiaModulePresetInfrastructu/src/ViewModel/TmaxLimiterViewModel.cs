/*
 * Binds three limiter parameters, Threshold, Attack and Release, plus a hidden flag for each, to a
 * TMaxLimiterConfig held in Subject. Each setter passes its value through the matching filter
 * policy and stores it with SetProperty. Only when SetProperty reports a change does it copy the
 * value into Subject and raise StateChanged, so Subject and the policies must be assigned before
 * any setter runs. Getters round the stored value for display while Subject keeps the unrounded
 * one, and ToggleHides flips all three flags through their setters.
 */
using Prism.Commands;
using Daltetia.Core.Behaviors;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using System;
using System.Windows.Input;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Tmax Limiter
    /// </summary>
    public sealed class TmaxLimiterViewModel : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged
    {
        #region var._

        /// <summary>
        /// Filtered values are kept at full precision; rounding happens only when the properties
        /// are read.
        /// </summary>
        private double _threshold;
        private double _attack;
        private double _release;

        /// <summary>
        /// Hidden flags are ints; ToggleHides maps 0 to 1 and any other value to 0.
        /// </summary>
        private int _isThresholdHidden;
        private int _isAttackHidden;
        private int _isReleaseHidden;

        private DelegateCommand _toggleHidesCommand;

        private Boolean _isVisible;
        private readonly Boolean _readOnly;

        public string VMName { get; set; }
        #endregion var._

        #region constructor_
        internal TmaxLimiterViewModel(string oemId, Boolean readOnly)
        {
            VMName = "TmaxLimiterViewModel";
            _toggleHidesCommand = new DelegateCommand(ToggleHides);
            _isVisible = true;
            this.DeviceBrandId = oemId;
            this._readOnly = readOnly;
        }

        #endregion constructor_

        #region INotifyPersistableStateChanged

        public event EventHandler StateChanged;

        #endregion INotifyPersistableStateChanged

        #region Commands

        public ICommand ToggleHidesCommand => _toggleHidesCommand;

        public TMaxLimiterConfig Subject { get; set; }

        /// <summary>
        /// Each flag goes through its setter, so every flag that actually changes writes to Subject
        /// and raises StateChanged, up to three events per call; for example flags 0, 1, 0 become
        /// 1, 0, 1.
        /// </summary>
        private void ToggleHides()
        {
            this.IsThresholdHidden = this.IsThresholdHidden == 0 ? 1 : 0;
            this.IsAttackHidden = this.IsAttackHidden == 0 ? 1 : 0;
            this.IsReleaseHidden = this.IsReleaseHidden == 0 ? 1 : 0;
        }

        private void OnStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Commands

        public double Threshold
        {
            // Rounds to one decimal on read, so a stored 12.34 reads as 12.3 while
            // Subject.Threshold holds 12.34.
            get => System.Math.Round(this._threshold, 1);
            set
            {
                // If the policy returns the value already stored, SetProperty reports no change
                // and neither Subject nor StateChanged is touched; Subject always receives the
                // policy's output, not the raw input.
                double newValue = ThresholdFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._threshold, newValue))
                {
                    this.Subject.Threshold = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsThresholdHidden
        {
            get => _isThresholdHidden;
            set
            {
                if (SetProperty(ref _isThresholdHidden, value))
                {
                    Subject.IsThresholdHidden = value;
                    OnStateChanged();
                }
            }
        }

        public double Attack
        {
            // Rounds to two decimals on read, so 0.456 reads as 0.46; Subject.Attack is given
            // _attack, which equals newValue once SetProperty has stored it.
            get => System.Math.Round(this._attack, 2);
            set
            {
                double newValue = AttackFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._attack, newValue))
                {
                    this.Subject.Attack = this._attack;
                    OnStateChanged();
                }
            }
        }

        public int IsAttackHidden
        {
            get => _isAttackHidden;
            set
            {
                if (SetProperty(ref _isAttackHidden, value))
                {
                    Subject.IsAttackHidden = value;
                    OnStateChanged();
                }
            }
        }

        public double Release
        {
            // Release is rounded to one decimal, like Threshold.
            get => System.Math.Round(this._release, 1);
            set
            {
                double newValue = ReleaseFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._release, newValue))
                {
                    this.Subject.Release = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsReleaseHidden
        {
            get => _isReleaseHidden;
            set
            {
                if (SetProperty(ref _isReleaseHidden, value))
                {
                    Subject.IsReleaseHidden = value;
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// OEM 장비 ID
        /// </summary>
        public string DeviceBrandId { get; }

        public IDoubleFilterPolicy ThresholdFilterPolicy { get; internal set; }
        public IDoubleFilterPolicy AttackFilterPolicy { get; internal set; }
        public IDoubleFilterPolicy ReleaseFilterPolicy { get; internal set; }

        public DoubleDialCursorProvider AttackDialCursor { get; internal set; }
        public DoubleDialCursorProvider ReleaseDialCursor { get; internal set; }
        public DoubleDialCursorProvider ThresholdDialCursor { get; internal set; }
        /// <summary>
        /// Visibility
        /// </summary>
        public override Boolean IsVisible
        {
            get => _isVisible;
            // Unlike the parameter setters, this neither writes to Subject nor raises
            // StateChanged.
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// Fixed at construction; nothing in this class reads it to block the setters.
        /// </summary>
        public Boolean IsReadOnly => _readOnly;
    }
}
