/*
 * Binds three Xmax limiter parameters, Threshold, Frequency and MinFrequency, plus a hidden flag
 * for each, to an XMaxLimiterConfig held in Subject. Each numeric setter filters its input through
 * the matching policy and stores it with SetProperty. Only when that reports a change does it copy
 * the value into Subject and raise StateChanged. Flags follow the same path unfiltered, getters
 * return stored values without rounding, and ToggleHides flips all three flags at once.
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
    /// Xmax Limiter
    /// </summary>
    public sealed class XmaxLimiterViewModel : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged
    {
        #region var._
        /// <summary>
        /// Stored as filtered; the getters apply no rounding, unlike TmaxLimiterViewModel.
        /// </summary>
        private double _threshold;
        private double _frequency;
        private double _minFrequency;
        /// <summary>
        /// Int flags; ToggleHides maps 0 to 1 and any other value to 0.
        /// </summary>
        private int _isFrequencyHidden;
        private int _isMinFrequencyHidden;
        private int _isThresholdHidden;
        private DelegateCommand _toggleHidesCommand;
        private Boolean _isVisible;
        private readonly Boolean _isReadOnly;
        public string VMName { get; set; }

        #endregion var._

        #region constructor_
        /// <summary>
        /// Leaves Subject, the policies and the dial cursors null; they have to be assigned before
        /// any parameter or flag setter is used, or the setter throws.
        /// </summary>
        internal XmaxLimiterViewModel(string oemId, Boolean isReadOnly)
        {
            VMName = "XmaxLimiterViewModel";
            _toggleHidesCommand = new DelegateCommand(ToggleHides);
            _isVisible = true;
            this.DeviceBrandId = oemId;
            _isReadOnly = isReadOnly; 
        }

        #endregion constructor_

        #region INotifyPersistableStateChanged

        public event EventHandler StateChanged;

        #endregion INotifyPersistableStateChanged

        #region Commands

        public ICommand ToggleHidesCommand => _toggleHidesCommand;

        /// <summary>
        /// Goes through each flag's setter, so every flag that changes updates Subject and raises
        /// StateChanged, up to three events per call; flags 1, 1, 0 become 0, 0, 1.
        /// </summary>
        private void ToggleHides()
        {
            this.IsThresholdHidden = this.IsThresholdHidden == 0 ? 1 : 0;
            this.IsFrequencyHidden = this.IsFrequencyHidden == 0 ? 1 : 0;
            this.IsMinFrequencyHidden = this.IsMinFrequencyHidden == 0 ? 1 : 0;
        }

        private void OnStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Commands

        public double Threshold
        {
            get => _threshold;
            set
            {
                // A policy result equal to the stored value leaves Subject unchanged and raises no
                // event; otherwise Subject.Threshold gets the filtered value, not the raw input.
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

        public double Frequency
        {
            get => this._frequency;
            set
            {
                // Frequency and MinFrequency are each filtered by their own policy, with no check
                // of one against the other here.
                double newValue = FrequencyFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._frequency, newValue))
                {
                    this.Subject.Frequency = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsFrequencyHidden
        {
            get => _isFrequencyHidden;
            set
            {
                if (SetProperty(ref _isFrequencyHidden, value))
                {
                    Subject.IsFrequencyHidden = value;
                    OnStateChanged();
                }
            }
        }

        public double MinFrequency
        {
            get => this._minFrequency;
            set
            {
                // MinFrequencyFilterPolicy alone decides the stored value, which is then mirrored
                // into Subject.MinFrequency.
                double newValue = MinFrequencyFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._minFrequency, newValue))
                {
                    this.Subject.MinFrequency = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsMinFrequencyHidden
        {
            get => _isMinFrequencyHidden;
            set
            {
                if (SetProperty(ref _isMinFrequencyHidden, value))
                {
                    Subject.IsMinFrequencyHidden = value;
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// OEM 장비 ID
        /// </summary>
        public string DeviceBrandId { get; }

        public IDoubleFilterPolicy ThresholdFilterPolicy { get; internal set; }
        public IDoubleFilterPolicy FrequencyFilterPolicy { get; internal set; }
        public IDoubleFilterPolicy MinFrequencyFilterPolicy { get; internal set; }

        /// <summary>
        /// The dial cursors are only exposed; nothing in this class reads them.
        /// </summary>
        public DoubleDialCursorProvider MinFrequencyDialCursor { get; internal set; }
        public DoubleDialCursorProvider FrequencyDialCursor { get; internal set; }
        public DoubleDialCursorProvider ThresholdDialCursor { get; internal set; }
        /// <summary>
        /// UI binding Model
        /// </summary>
        public XMaxLimiterConfig Subject { get; internal set; }
        /// <summary>
        /// Visibility
        /// </summary>
        public override Boolean IsVisible
        {
            get => _isVisible;
            // Only stores visibility; no Subject write and no StateChanged.
            set => SetProperty(ref this._isVisible, value);
        }
        /// <summary>
        /// Fixed at construction; the setters above do not check it.
        /// </summary>
        public Boolean IsReadOnly => _isReadOnly;
    }
}
