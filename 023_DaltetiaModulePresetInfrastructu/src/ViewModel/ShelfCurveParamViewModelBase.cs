/*
 * Shared logic for shelf EQ panels that keep a ShelfEqPoint in Subject, their own fields and a
 * shelf curve in step. The base class owns the frequency, gain and slope setters and the hidden
 * flags. Each value is snapped by its filter and checked for change, then written to Subject,
 * handed to an abstract Push method and reported through StateChanged. Subclasses supply the
 * curve: they implement the Push methods, subscribe Curve_EqPointAltered and undo that in Dispose.
 * The low shelf takes its curve through a settable property; the high shelf takes it in its
 * constructor and cannot swap it.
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
    /// Panel of one shelf EQ point. Values set here are snapped, written to Subject and pushed to
    /// the curve; dragging the curve comes back through its EqPointAltered event. The builder may
    /// seed the internal fields directly so that seeding writes nothing.
    /// </summary>
    public abstract class ShelfCurveParamViewModelBase : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged, IDisposable
    {
        /// <summary>
        /// Seeding these skips the setters, so the fields and Subject must already agree; nothing
        /// in this class copies one into the other.
        /// </summary>
        internal double _frequency;
        internal double _gain;
        internal double _slope;
        private int _isFrequencyHidden;
        private int _isGainHidden;
        private int _isSlopeHidden;
        private bool _isVisible = true;

        protected ShelfCurveParamViewModelBase(string oemId)
        {
            DeviceBrandId = oemId;
        }

        /// <summary>
        /// Raised once for each changed persisted value, and never for IsVisible.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// OEM id of the preset.
        /// </summary>
        public string DeviceBrandId { get; }

        public string Title { get; set; }

        public ShelfEqPoint Subject { get; set; }

        public IFindNearestQuantisedDoubleValueProvider GainFilter { get; set; }
        public IFindNearestQuantisedDoubleValueProvider SlopeFilter { get; set; }
        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; set; }

        public IDialBehaviourCursorProvider GainDialCursor { get; set; }
        public IDialBehaviourCursorProvider SlopeDialCursor { get; set; }
        public IDialBehaviourCursorProvider FrequencyDialCursor { get; set; }

        public double Frequency
        {
            get => _frequency;
            set
            {
                // Snap first, then compare: if the filter maps the input onto the stored
                // frequency, nothing is written or pushed.
                var newValue = FrequencyFilter.Parse(value).Value;
                if (!SetProperty(ref _frequency, newValue)) return;
                Subject.Frequency = newValue;
                // Subject is written before the push, so a subclass's Push method runs with
                // Subject already updated.
                PushFrequency(newValue);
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
                PushGain(newValue);
                OnStateChanged();
            }
        }

        public double Slope
        {
            get => _slope;
            set
            {
                // Slope has its own filter, so its steps do not depend on the gain or frequency
                // steps.
                var newValue = SlopeFilter.Parse(value).Value;
                if (!SetProperty(ref _slope, newValue)) return;
                Subject.Slope = newValue;
                PushSlope(newValue);
                OnStateChanged();
            }
        }

        public int IsFrequencyHidden
        {
            get => _isFrequencyHidden;
            set
            {
                // Hidden flags have no Push call, so they never reach the curve.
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

        public int IsSlopeHidden
        {
            get => _isSlopeHidden;
            set
            {
                if (!SetProperty(ref _isSlopeHidden, value)) return;
                Subject.IsSlopeHidden = value;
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
        /// Called only after a real change. Both implementations shown skip the push when their
        /// _curve is null.
        /// </summary>
        protected abstract void PushFrequency(double value);
        protected abstract void PushGain(double value);
        protected abstract void PushSlope(double value);

        protected void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Protected so subclasses can subscribe it. It applies only the flagged values, in the
        /// order frequency, gain, slope, through the setters, so each is snapped and may raise
        /// StateChanged on its own.
        /// </summary>
        protected void Curve_EqPointAltered(object sender, ShelfCurveEqPointAlteredEventArgs e)
        {
            if (e.IsFrequencyAltered) Frequency = e.Frequency;
            if (e.IsGainAltered) Gain = e.Gain;
            if (e.IsSlopeAltered) Slope = e.Slope;
        }

        /// <summary>
        /// Each subclass detaches Curve_EqPointAltered from its curve here.
        /// </summary>
        public abstract void Dispose();
    }

    /// <summary>
    /// Low shelf EQ point of an input or output channel.
    /// </summary>
    public sealed class LowShelfCurveParamViewModel : ShelfCurveParamViewModelBase
    {
        /// <summary>
        /// Null until Curve is set.
        /// </summary>
        private LowShelfEqCurveViewModel _curve;

        public LowShelfCurveParamViewModel(string oemId) : base(oemId)
        {
        }

        public LowShelfEqCurveViewModel Curve
        {
            get => _curve;
            set
            {
                // The old curve is detached before the new one is attached; assigning null only
                // detaches.
                if (_curve != null) _curve.EqPointAltered -= Curve_EqPointAltered;
                _curve = value;
                if (_curve != null) _curve.EqPointAltered += Curve_EqPointAltered;
            }
        }

        protected override void PushFrequency(double value) { if (_curve != null) _curve.Frequency = value; }
        protected override void PushGain(double value) { if (_curve != null) _curve.Gain = value; }
        protected override void PushSlope(double value) { if (_curve != null) _curve.Slope = value; }

        /// <summary>
        /// Detaches through the setter; a second call finds no curve and does nothing.
        /// </summary>
        public override void Dispose() => Curve = null;
    }

    /// <summary>
    /// High shelf EQ point of an output channel.
    /// </summary>
    public sealed class HighShelfCurveParamViewModel : ShelfCurveParamViewModelBase
    {
        private HighShelfEqCurveViewModel _curve;

        /// <summary>
        /// The curve is required: a null curve throws NullReferenceException on the subscription
        /// below.
        /// </summary>
        public HighShelfCurveParamViewModel(HighShelfEqCurveViewModel curve, string oemId) : base(oemId)
        {
            _curve = curve;
            _curve.EqPointAltered += Curve_EqPointAltered;
        }

        /// <summary>
        /// Read-only, so the curve cannot be swapped; it becomes null after Dispose.
        /// </summary>
        public HighShelfEqCurveViewModel Curve => _curve;

        /// <summary>
        /// The null checks matter after Dispose, when later edits still update Subject but reach no
        /// curve.
        /// </summary>
        protected override void PushFrequency(double value) { if (_curve != null) _curve.Frequency = value; }
        protected override void PushGain(double value) { if (_curve != null) _curve.Gain = value; }
        protected override void PushSlope(double value) { if (_curve != null) _curve.Slope = value; }

        public override void Dispose()
        {
            // A second call finds _curve null and skips the unsubscribe.
            if (_curve != null) _curve.EqPointAltered -= Curve_EqPointAltered;
            _curve = null;
        }
    }
}
