/*
 * Bell EQ point panels for input and output channels share this base. In each setter, the
 * SetProperty result gates every later step, so StateChanged fires once per real change and an
 * equal value coming back from the curve ends the round trip. The output panel adds an all-pass
 * flag that each curve edit sets before the base applies the other fields. Dispose drops the curve
 * subscription.
 */
using System;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Panel of one bell EQ point. Values set here are snapped, written to Subject and pushed to
    /// the curve; dragging the curve comes back through its EqPointAltered event. Subject and the
    /// filters must be assigned before any value.
    /// </summary>
    public abstract class BellResponseCurveParamViewModelBase : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged, IDisposable
    {
        /// <summary>
        /// The attached curve is held in a field so the setter can detach the handler from the
        /// curve being replaced.
        /// </summary>
        private BellCurveViewModel _curve;
        private double _frequency;
        private double _gain;
        private double _width;
        private string _displayWidth;
        /// <summary>
        /// The hide flags are ints and go to Subject as given, with no filter and no curve update.
        /// </summary>
        private int _isFrequencyHidden;
        private int _isGainHidden;
        private int _isWidthHidden;
        private bool _isVisible = true;

        protected BellResponseCurveParamViewModelBase(string oemId)
        {
            DeviceBrandId = oemId;
        }

        public event EventHandler StateChanged;

        /// <summary>
        /// OEM id of the preset.
        /// </summary>
        public string DeviceBrandId { get; }

        public string Title { get; set; }

        public BellEqConfigPointConfig Subject { get; set; }

        public IFindNearestQuantisedDoubleValueProvider GainFilter { get; set; }
        public IFindNearestQuantisedDoubleValueProvider WidthFilter { get; set; }
        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; set; }

        public IDialBehaviourCursorProvider GainDialCursor { get; set; }
        public IDialBehaviourCursorProvider WidthDialCursor { get; set; }
        public IDialBehaviourCursorProvider FrequencyDialCursor { get; set; }

        public BellCurveViewModel Curve
        {
            get => _curve;
            set
            {
                // Detaching before replacing keeps a dropped curve from still driving this panel;
                // null is allowed on both sides, which Dispose relies on.
                if (_curve != null) _curve.EqPointAltered -= Curve_EqPointAltered;
                _curve = value;
                if (_curve != null) _curve.EqPointAltered += Curve_EqPointAltered;
            }
        }

        public double Frequency
        {
            get => _frequency;
            set
            {
                // The filter's result replaces the raw value, so the field, Subject and the curve
                // all hold the filtered number.
                var newValue = FrequencyFilter.Parse(value).Value;
                // An unchanged filtered value returns here: nothing is written, the curve is not
                // touched and StateChanged is not raised.
                if (!SetProperty(ref _frequency, newValue)) return;
                Subject.Frequency = newValue;
                // Without a curve, the value still reaches Subject.
                if (_curve != null) _curve.Frequency = newValue;
                OnStateChanged();
            }
        }

        public double Gain
        {
            get => _gain;
            set
            {
                var newValue = GainFilter.Parse(value).Value;
                if (!SetProperty(ref _gain, newValue)) return;
                Subject.Gain = newValue;
                if (_curve != null) _curve.Gain = newValue;
                OnStateChanged();
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                var newValue = WidthFilter.Parse(value).Value;
                if (!SetProperty(ref _width, newValue)) return;
                Subject.Width = newValue;
                if (_curve != null) _curve.Width = newValue;
                // Formatted with the current culture, so a width of 0.5 shows as "0.5oct" under
                // English settings.
                DisplayWidth = $"{newValue}oct";
                OnStateChanged();
            }
        }

        public string DisplayWidth
        {
            get => _displayWidth;
            set => SetProperty(ref _displayWidth, value);
        }

        public int IsFrequencyHidden
        {
            get => _isFrequencyHidden;
            set
            {
                // Same gate as the values: only a different flag is written and announced.
                if (!SetProperty(ref _isFrequencyHidden, value)) return;
                Subject.IsFrequencyHidden = value;
                OnStateChanged();
            }
        }

        public int IsGainHidden
        {
            get => _isGainHidden;
            set
            {
                if (!SetProperty(ref _isGainHidden, value)) return;
                Subject.IsGainHidden = value;
                OnStateChanged();
            }
        }

        public int IsWidthHidden
        {
            get => _isWidthHidden;
            set
            {
                if (!SetProperty(ref _isWidthHidden, value)) return;
                Subject.IsWidthHidden = value;
                OnStateChanged();
            }
        }

        /// <summary>
        /// View state only: not written to Subject.
        /// </summary>
        public override bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// The output subclass shares this for its all-pass flag.
        /// </summary>
        protected void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void Curve_EqPointAltered(object sender, BellCurveEqPointAlteredEventArgs e)
        {
            // Only the parts the event marks as altered are applied, frequency then gain then
            // width. Each goes through its public setter, so it is filtered, written to Subject
            // and echoed back to the curve.
            if (e.IsFrequencyAltered) Frequency = e.Frequency;
            if (e.IsGainAltered) Gain = e.Gain;
            if (e.IsWidthAltered) Width = e.Width;
        }

        /// <summary>
        /// Setting Curve to null runs its setter, which unsubscribes from the current curve.
        /// </summary>
        public void Dispose() => Curve = null;
    }

    /// <summary>
    /// Bell EQ point of an input channel.
    /// </summary>
    public sealed class InputBellResponseCurveParamViewModel : BellResponseCurveParamViewModelBase
    {
        public InputBellResponseCurveParamViewModel(string oemId) : base(oemId)
        {
        }
    }

    /// <summary>
    /// Bell EQ point of an output channel, which may also act as an all-pass filter.
    /// </summary>
    public sealed class OutputBellResponseCurveParamViewModel : BellResponseCurveParamViewModelBase
    {
        private bool _isAllPassFilterMode;

        public OutputBellResponseCurveParamViewModel(string oemId) : base(oemId)
        {
        }

        public bool IsAllPassFilterMode
        {
            get => _isAllPassFilterMode;
            set
            {
                if (!SetProperty(ref _isAllPassFilterMode, value)) return;
                Subject.IsAllPassFilterOn = value;
                OnStateChanged();
            }
        }

        protected override void Curve_EqPointAltered(object sender, BellCurveEqPointAlteredEventArgs e)
        {
            // The all-pass flag is taken from every curve event, unlike the three values, which
            // are gated by their altered flags. It is set before them.
            IsAllPassFilterMode = e.IsAllPassFilterMode;
            base.Curve_EqPointAltered(sender, e);
        }
    }
}
