/*
 * Keeps the input high-pass filter's frequency, shape, out state and hidden flags in step between
 * its fields, the InputHighPassEqPointConfig in Subject and the attached curve. Frequency and the
 * hidden flags follow one order: snap, compare, write, push, notify. The shape comes from the
 * palette's Filter and is matched to the curve's supported filters by device value. The curve and
 * the palette both report back through PropertyChanged, so the panel subscribes to each and
 * Dispose releases both. IsOut is shared with the curve but is never stored in Subject or reported
 * as a state change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Panel of the input high-pass filter. Frequency and shape set here are written to Subject
    /// and pushed to the curve; a frequency dragged on the curve comes back through its
    /// PropertyChanged. At or below FrequencyOutLimit the filter is out.
    /// </summary>
    public sealed class InputHighPassFilterParamViewModel : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged, IDisposable
    {
        /// <summary>
        /// Internal so code in the same assembly can seed frequency and out state directly,
        /// skipping the Subject write, the curve push and the StateChanged that the setters do.
        /// </summary>
        internal double _frequency;
        internal bool _isOut;
        private InputHighPassCurveViewModel _curve;
        private FilterSelectionPaletteViewModel _filterPalette;
        private int _isFrequencyHidden;
        private int _isShapeHidden;
        private bool _isVisible = true;

        public InputHighPassFilterParamViewModel(string oemId)
        {
            DeviceBrandId = oemId;
        }

        /// <summary>
        /// Raised for frequency, hidden-flag and shape changes; IsOut and IsVisible never raise it.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// OEM id of the preset.
        /// </summary>
        public string DeviceBrandId { get; }

        public string Title { get; set; }

        public InputHighPassEqPointConfig Subject { get; set; }

        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; set; }
        public IDialBehaviourCursorProvider FrequencyDialCursor { get; set; }
        public IQuantisedDoubleValue FrequencyOutLimit { get; set; }

        /// <summary>
        /// Brings an out filter back in.
        /// </summary>
        public ICommand ActivateCommand { get; set; }

        public InputHighPassCurveViewModel Curve
        {
            get => _curve;
            set
            {
                // The old curve is detached first, so only the current curve's frequency and out
                // state flow back.
                if (_curve != null) _curve.PropertyChanged -= Curve_PropertyChanged;
                _curve = value;
                if (_curve != null) _curve.PropertyChanged += Curve_PropertyChanged;
            }
        }

        /// <summary>
        /// The shape choices; choosing one writes its id to Subject and applies it to the curve.
        /// </summary>
        public FilterSelectionPaletteViewModel FilterPalette
        {
            get => _filterPalette;
            set
            {
                // Same swap for the palette, so only the current palette's choice reaches Subject.
                if (_filterPalette != null) _filterPalette.PropertyChanged -= FilterPalette_PropertyChanged;
                _filterPalette = value;
                if (_filterPalette != null) _filterPalette.PropertyChanged += FilterPalette_PropertyChanged;
            }
        }

        public double Frequency
        {
            get => _frequency;
            set
            {
                // Snapped before the change check, so a drag that snaps onto the stored frequency
                // writes nothing.
                var newValue = FrequencyFilter.Parse(value).Value;
                if (!SetProperty(ref _frequency, newValue)) return;
                Subject.Frequency = newValue;
                if (_curve != null) _curve.Frequency = newValue;
                OnStateChanged();
            }
        }

        public bool IsOut
        {
            get => _isOut;
            set
            {
                // Only mirrored to the curve. When the curve's own IsOut change calls back here,
                // any further callback finds the value already equal and stops.
                if (!SetProperty(ref _isOut, value)) return;
                if (_curve != null) _curve.IsOut = value;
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

        public int IsShapeHidden
        {
            get => _isShapeHidden;
            set
            {
                if (!SetProperty(ref _isShapeHidden, value)) return;
                Subject.IsFilterShapeHidden = value;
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

        private void Curve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads from the current _curve rather than from the sender. The frequency goes
            // through the setter, so it is snapped before it is stored.
            if (e.PropertyName == nameof(InputHighPassCurveViewModel.Frequency)) Frequency = _curve.Frequency;
            else if (e.PropertyName == nameof(InputHighPassCurveViewModel.IsOut)) IsOut = _curve.IsOut;
        }

        private void FilterPalette_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores other palette properties and a cleared choice, so setting Filter to null
            // leaves the stored shape alone.
            if (e.PropertyName != nameof(FilterSelectionPaletteViewModel.Filter) || _filterPalette.Filter == null) return;
            var shapeId = _filterPalette.Filter.ShapeId;
            // Choosing the shape that is already stored does nothing: no curve update and no
            // StateChanged.
            if (Subject.FilterShape == shapeId) return;
            Subject.FilterShape = shapeId;
            // First throws InvalidOperationException if the curve's SupportedFilters has no entry
            // whose DeviceValue equals the shape id, so both lists must be built from the same
            // ids.
            if (_curve != null) _curve.Filter = _curve.SupportedFilters.First(i => i.DeviceValue == shapeId);
            OnStateChanged();
        }

        /// <summary>
        /// Setting both to null detaches the two handlers; the curve and the palette themselves are
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            Curve = null;
            FilterPalette = null;
        }
    }
}
