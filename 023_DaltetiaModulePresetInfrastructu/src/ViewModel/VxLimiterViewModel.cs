/*
 * Binds a VX limiter's six numeric parameters (Threshold, ThresholdAsc, ThresholdHi, Overshoot,
 * OvershootHi and VxFrequency), a VX mode switch and seven int hidden flags to a VxLimiterConfig
 * held in Subject. Each numeric setter filters its input through the matching policy property and
 * stores it with SetProperty. Only on a reported change does it copy the filtered value into
 * Subject and raise StateChanged. Flag and mode setters follow the same path without filtering.
 * Subject and the six policies must be set before these setters run, and ToggleHides inverts all
 * seven flags in one call.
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
    /// VX Limiter
    /// </summary>
    public sealed class VxLimiterViewModel : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged
    {
        #region var._

        /// <summary>
        /// Values are stored as filtered; unlike TmaxLimiterViewModel, these getters apply no
        /// rounding.
        /// </summary>
        private double _threshold;
        private double _thresholdAsc;
        private double _thresholdHi;
        private double _overshoot;
        private double _overshootHi;
        private double _vxFrequency;

        /// <summary>
        /// Its hidden flag is kept in _isOnHidden and exposed as IsVxModeHidden.
        /// </summary>
        private bool _isVxMode;

        /// <summary>
        /// One flag per numeric parameter plus one for the mode switch; ToggleHides maps 0 to 1 and
        /// any other value to 0 for each.
        /// </summary>
        private int _isOnHidden;//vx mode
        private int _isOvershootHidden;
        private int _isOvershootHiHidden;
        private int _isThresholdHidden;
        private int _isThresholdAscHidden;
        private int _isThresholdHiHidden;
        private int _isVxFrequencyHidden;


        private DelegateCommand _toggleHidesCommand;

        private Boolean _isVisible;
        private readonly Boolean _readOnly;

        public string VMName { get; set; }
        #endregion var._

        #region constructor_
        internal VxLimiterViewModel(string oemId, Boolean readOnly)
        {
            VMName = "VxLimiterViewModel";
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

        /// <summary>
        /// Every flag goes through its setter, so each one that changes writes to Subject and
        /// raises its own StateChanged, up to seven events per call. IsVxMode itself is left as it
        /// is. Mixed flags stay mixed but inverted; for example, OvershootHi 1 and Overshoot 0
        /// become 0 and 1.
        /// </summary>
        private void ToggleHides()
        {
            this.IsOvershootHiHidden = this.IsOvershootHiHidden == 0 ? 1 : 0;
            this.IsOvershootHidden = this.IsOvershootHidden == 0 ? 1 : 0;

            this.IsThresholdHiHidden = this.IsThresholdHiHidden == 0 ? 1 : 0;
            this.IsThresholdHidden = this.IsThresholdHidden == 0 ? 1 : 0;
            this.IsThresholdAscHidden = this.IsThresholdAscHidden == 0 ? 1 : 0;
            this.IsVxFrequencyHidden = this.IsVxFrequencyHidden == 0 ? 1 : 0;
            this.IsVxModeHidden = this.IsVxModeHidden == 0 ? 1 : 0;
        }

        private void OnStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Commands
        /// <summary>
        /// The mode switch has no filter policy: any change goes straight into Subject.IsVxMode and
        /// raises StateChanged.
        /// </summary>
        public Boolean IsVxMode
        {
            get => _isVxMode;
            set
            {
                if (SetProperty(ref _isVxMode, value))
                {
                    this.Subject.IsVxMode = value;
                    OnStateChanged();
                }
            }
        }
        /// <summary>
        /// Reads and writes _isOnHidden and mirrors changes into Subject.IsVxModeHidden.
        /// </summary>
        public int IsVxModeHidden
        {
            get => _isOnHidden;
            set
            {
                if (SetProperty(ref _isOnHidden, value))
                {
                    Subject.IsVxModeHidden = value;
                    OnStateChanged();
                }
            }
        }

        public double Threshold
        {
            get => this._threshold;
            set
            {
                // When the policy returns the value already stored, Subject is not written and no
                // event fires; Subject receives the policy's output, not the raw input.
                double newValue = ThresholdFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._threshold, newValue))
                {
                    this.Subject.Threshold = newValue;
                    OnStateChanged();
                }
            }
        }


        public double ThresholdAsc
        {
            get => this._thresholdAsc;
            set
            {
                // ThresholdAsc is filtered by its own ThresholdAscFilterPolicy, so it is handled
                // apart from Threshold and ThresholdHi; none of the three is checked against the
                // others here.
                double newValue = ThresholdAscFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._thresholdAsc, newValue))
                {
                    this.Subject.ThresholdAsc = newValue;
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

        public int IsThresholdAscHidden
        {
            get => _isThresholdAscHidden;
            set
            {
                if (SetProperty(ref _isThresholdAscHidden, value))
                {
                    Subject.IsThresholdAscHidden = value;
                    OnStateChanged();
                }
            }
        }

        public double ThresholdHi
        {
            get => this._thresholdHi;
            set
            {
                // Uses ThresholdHiFilterPolicy and writes only Subject.ThresholdHi, leaving the
                // other thresholds untouched.
                double newValue = ThresholdHiFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._thresholdHi, newValue))
                {
                    this.Subject.ThresholdHi = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsThresholdHiHidden
        {
            get => _isThresholdHiHidden;
            set
            {
                if (SetProperty(ref _isThresholdHiHidden, value))
                {
                    Subject.IsThresholdHiHidden = value;
                    OnStateChanged();
                }
            }
        }

        public double Overshoot
        {
            get => this._overshoot;
            set
            {
                // Overshoot and OvershootHi each run through their own policy and Subject field,
                // with no check between the two.
                double newValue = OvershootFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._overshoot, newValue))
                {
                    this.Subject.Overshoot = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsOvershootHidden
        {
            get => _isOvershootHidden;
            set
            {
                if (SetProperty(ref _isOvershootHidden, value))
                {
                    Subject.IsOvershootHidden = value;
                    OnStateChanged();
                }
            }
        }

        public double OvershootHi
        {
            get => this._overshootHi;
            set
            {
                double newValue = OvershootHiFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._overshootHi, newValue))
                {
                    this.Subject.OvershootHi = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsOvershootHiHidden
        {
            get => _isOvershootHiHidden;
            set
            {
                if (SetProperty(ref _isOvershootHiHidden, value))
                {
                    Subject.IsOvershootHiHidden = value;
                    OnStateChanged();
                }
            }
        }



        public double VxFrequency
        {
            get => this._vxFrequency;
            set
            {
                // VxFrequency is stored whether or not IsVxMode is on; the mode switch does not
                // gate this setter.
                double newValue = VxFrequencyFilterPolicy.Parse(value);
                if (this.SetProperty(ref this._vxFrequency, newValue))
                {
                    this.Subject.VxFrequency = newValue;
                    OnStateChanged();
                }
            }
        }

        public int IsVxFrequencyHidden
        {
            get => _isVxFrequencyHidden;
            set
            {
                if (SetProperty(ref _isVxFrequencyHidden, value))
                {
                    Subject.IsVxFrequencyHidden = value;
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// OEM 장비 ID
        /// </summary>
        public string DeviceBrandId { get; }

        // Dial Cursors and Filter Policies
        public DoubleDialCursorProvider VxFrequencyDialCursor { get; internal set; }
        /// <summary>
        /// Each numeric parameter pairs a DoubleDialCursorProvider with an IDoubleFilterPolicy;
        /// only the policies are read in this class, by the matching setters, and a null policy
        /// makes its setter throw.
        /// </summary>
        public IDoubleFilterPolicy VxFrequencyFilterPolicy { get; internal set; }
        public DoubleDialCursorProvider OvershootHiDialCursor { get; internal set; }
        public IDoubleFilterPolicy OvershootHiFilterPolicy { get; internal set; }
        public DoubleDialCursorProvider OvershootDialCursor { get; internal set; }
        public IDoubleFilterPolicy OvershootFilterPolicy { get; internal set; }
        public DoubleDialCursorProvider ThresholdDialCursor { get; internal set; }
        public IDoubleFilterPolicy ThresholdFilterPolicy { get; internal set; }
        public DoubleDialCursorProvider ThresholdAscDialCursor { get; internal set; }
        public IDoubleFilterPolicy ThresholdAscFilterPolicy { get; internal set; }
        public DoubleDialCursorProvider ThresholdHiDialCursor { get; internal set; }
        public IDoubleFilterPolicy ThresholdHiFilterPolicy { get; internal set; }

        /// <summary>
        /// Subject : Binding Model
        /// </summary>
        public VxLimiterConfig Subject { get; set; }

        /// <summary>
        /// Visibility
        /// </summary> 
        public override Boolean IsVisible
        {
            get => _isVisible;
            // Changes only the stored visibility; it does not write to Subject or raise
            // StateChanged.
            set => SetProperty(ref _isVisible, value);
        }
        /// <summary>
        /// Set once in the constructor; no setter here consults it.
        /// </summary>
        public Boolean IsReadOnly => _readOnly;
    }
}
