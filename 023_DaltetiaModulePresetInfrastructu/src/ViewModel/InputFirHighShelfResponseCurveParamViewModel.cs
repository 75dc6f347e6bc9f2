/*
 * Keeps one input FIR high-shelf point in step between the panel's own fields, the InputFirEqPoint
 * in Subject and the attached curve. Each value setter runs its filter where one exists and stops
 * if Prism's SetProperty finds no change. It then writes Subject, pushes the value to the curve
 * and raises StateChanged. Edits made on the curve arrive through Curve_EqPointAltered and replay
 * through the same setters, so both directions share one path. Subject and the value filters must
 * be set before any setter runs, and Dispose detaches the curve.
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
    /// Panel of the input FIR high shelf. Values set here are snapped, written to Subject and
    /// pushed to the curve; changes made on the curve come back through its EqPointAltered event.
    /// </summary>
    public sealed class InputFirHighShelfResponseCurveParamViewModel : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged, IDisposable
    {
        /// <summary>
        /// Null until Curve is assigned, and every push to it is guarded, so the panel also works
        /// without a chart.
        /// </summary>
        private InputFirHighShelfEqCurveViewModel _curve;
        private double _frequency;
        private double _gain;
        private bool _isEnabled;
        private int _isEnabledHidden;
        private int _isFrequencyHidden;
        private int _isGainHidden;
        private bool _isVisible = true;

        public InputFirHighShelfResponseCurveParamViewModel(string oemId)
        {
            DeviceBrandId = oemId;
        }

        /// <summary>
        /// Raised once for each changed persisted value; a value that ends up equal to the stored
        /// one raises nothing.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// OEM id of the preset.
        /// </summary>
        public string DeviceBrandId { get; }

        public string Title { get; set; }

        public InputFirEqPoint Subject { get; set; }

        public IFindNearestQuantisedDoubleValueProvider GainFilter { get; set; }
        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; set; }
        public IDialBehaviourCursorProvider GainDialCursor { get; set; }
        public IDialBehaviourCursorProvider FrequencyDialCursor { get; set; }

        public InputFirHighShelfEqCurveViewModel Curve
        {
            get => _curve;
            // The old curve is detached before the new one is attached, so only one curve feeds
            // edits back; assigning null, as Dispose does, only detaches.
            set
            {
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
                // Snapping happens before the change check. For example, if the filter maps 1003
                // to 1000 while 1000 is stored, the setter returns at once with nothing written.
                var newValue = FrequencyFilter.Parse(value).Value;
                if (!SetProperty(ref _frequency, newValue)) return;
                // Subject must be non-null here, or this line throws after the field has already
                // changed.
                Subject.Frequency = newValue;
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

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // A bool needs no snapping, so only the change check guards it.
                if (!SetProperty(ref _isEnabled, value)) return;
                Subject.IsEnabled = value;
                if (_curve != null) _curve.IsEnabled = value;
                OnStateChanged();
            }
        }

        public int IsEnabledHidden
        {
            get => _isEnabledHidden;
            set
            {
                // Hidden flags go to Subject only; nothing in this class passes them to the curve.
                if (!SetProperty(ref _isEnabledHidden, value)) return;
                Subject.IsEnabledHidden = value;
                OnStateChanged();
            }
        }

        public int IsFrequencyHidden
        {
            get => _isFrequencyHidden;
            set
            {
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

        /// <summary>
        /// View state only: not written to Subject.
        /// </summary>
        public override bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        private void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Only the values the event flags as altered are replayed, and they go through the public
        /// setters, so curve edits are snapped, stored and reported like panel edits. One event can
        /// raise StateChanged up to three times, in the order enabled, frequency, gain.
        /// </summary>
        private void Curve_EqPointAltered(object sender, InputFirHighShelfCurveEqPointAlteredEventArgs e)
        {
            if (e.IsEnabledAltered) IsEnabled = e.IsEnabled;
            if (e.IsFrequencyAltered) Frequency = e.Frequency;
            if (e.IsGainAltered) Gain = e.Gain;
        }

        /// <summary>
        /// Detaches from the curve's event so the curve no longer calls this panel; Subject and the
        /// field values stay as they are.
        /// </summary>
        public void Dispose() => Curve = null;
    }
}
