/*
 * Keeps one crossover pass's settings in step across three places: the pass config record, its
 * response curve and the filter palette. Setting Frequency or a hide flag writes the config and
 * raises StateChanged. A frequency dragged on the curve and a shape picked in the palette arrive
 * through PropertyChanged handlers and take the same route. The base class holds all of this
 * logic, and the high- and low-pass subclasses only map it onto their typed curve. Dispose removes
 * both subscriptions.
 */
using System;
using System.ComponentModel;
using Daltetia.Core.Behaviors;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Panel of one crossover pass. Frequency and shape set here are written to the pass config
    /// and pushed to the curve; a frequency dragged on the curve comes back through its
    /// PropertyChanged.
    /// </summary>
    public abstract class XOverPassFilterViewModelBase : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged, IDisposable
    {
        private readonly ResponseCurveBase _curve;
        private double _frequency;
        private int _isFrequencyHidden;
        private int _isFilterShapeHidden;
        private bool _isVisible = true;

        /// <summary>
        /// Fields are seeded from the config and nothing is pushed to the curve, so the curve keeps
        /// its current frequency and filter until one of them changes. Handlers are attached last,
        /// after every field is set.
        /// </summary>
        protected XOverPassFilterViewModelBase(XOverPassConfig subject, ResponseCurveBase curve, FilterSelectionPaletteViewModel palette, string oemId, bool readOnly)
        {
            Subject = subject;
            _curve = curve;
            FilterPalette = palette;
            DeviceBrandId = oemId;
            IsReadOnly = readOnly;
            _frequency = subject.Frequency;
            _isFrequencyHidden = subject.IsFrequencyHidden;
            _isFilterShapeHidden = subject.IsFilterShapeHidden;
            _curve.PropertyChanged += Curve_PropertyChanged;
            FilterPalette.PropertyChanged += FilterPalette_PropertyChanged;
        }

        /// <summary>
        /// Raised after a frequency, hide flag or filter shape is written to Subject; IsVisible
        /// never raises it.
        /// </summary>
        public event EventHandler StateChanged;

        public XOverPassConfig Subject { get; }

        public FilterSelectionPaletteViewModel FilterPalette { get; }

        /// <summary>
        /// OEM id of the preset.
        /// </summary>
        public string DeviceBrandId { get; }

        public bool IsReadOnly { get; }

        public abstract FrequencyResponseCollection FrequencyResponse { get; }

        public abstract IDialBehaviourCursorProvider FrequencyDialCursor { get; }

        public double Frequency
        {
            get => _frequency;
            set
            {
                // The curve snaps the value; the snapped value comes back through its
                // PropertyChanged and is stored from there.
                CurveFrequency = value;
                // Reading back instead of storing value keeps the curve's result: asking for 1013
                // on a curve that snaps to 1000 stores 1000 in _frequency and Subject. If the
                // curve reports its change synchronously, the nested Curve_PropertyChanged call
                // stores the value first, this SetProperty returns false, and Subject and
                // StateChanged are written once.
                var newValue = CurveFrequency;
                if (!SetProperty(ref _frequency, newValue)) return;
                Subject.Frequency = newValue;
                OnStateChanged();
            }
        }

        public int IsFrequencyHidden
        {
            get => _isFrequencyHidden;
            set
            {
                // Setting the flag it already holds returns here: Subject is not written and no
                // StateChanged fires.
                if (!SetProperty(ref _isFrequencyHidden, value)) return;
                Subject.IsFrequencyHidden = value;
                OnStateChanged();
            }
        }

        public int IsFilterShapeHidden
        {
            get => _isFilterShapeHidden;
            set
            {
                if (!SetProperty(ref _isFilterShapeHidden, value)) return;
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

        protected abstract double CurveFrequency { get; set; }

        protected abstract void SetCurveFilter(int filterId);

        private void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        private void Curve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The curve's property is matched by the string "Frequency". A drag goes through the
            // Frequency setter, so it is stored, written to Subject and announced like a panel
            // edit.
            if (e.PropertyName == nameof(Frequency)) Frequency = CurveFrequency;
        }

        private void FilterPalette_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(FilterSelectionPaletteViewModel.Filter) || FilterPalette.Filter == null) return;
            var shapeId = FilterPalette.Filter.ShapeId;
            // Picking the shape already in Subject returns here, so SetCurveFilter is not called
            // and no StateChanged fires.
            if (Subject.FilterShape == shapeId) return;
            Subject.FilterShape = shapeId;
            SetCurveFilter(shapeId);
            OnStateChanged();
        }

        /// <summary>
        /// Without this the curve and palette keep references to this view model, and their changes
        /// would keep writing Subject.
        /// </summary>
        public void Dispose()
        {
            _curve.PropertyChanged -= Curve_PropertyChanged;
            FilterPalette.PropertyChanged -= FilterPalette_PropertyChanged;
        }
    }

    /// <summary>
    /// High-pass side of an output crossover.
    /// </summary>
    public sealed class HighPassXOverFilterViewModel : XOverPassFilterViewModelBase
    {
        /// <summary>
        /// Curve is assigned only after the base constructor returns, so that constructor must not
        /// reach CurveFrequency, FrequencyResponse or SetCurveFilter.
        /// </summary>
        public HighPassXOverFilterViewModel(XOverPassConfig subject, XOverHighPassFilterCurveViewModel curve, FilterSelectionPaletteViewModel palette, string oemId, bool readOnly)
            : base(subject, curve, palette, oemId, readOnly)
        {
            Curve = curve;
        }

        public XOverHighPassFilterCurveViewModel Curve { get; }

        public override FrequencyResponseCollection FrequencyResponse => Curve.FrequencyResponse;

        public override IDialBehaviourCursorProvider FrequencyDialCursor => Curve.FrequencyDialCursor;

        protected override double CurveFrequency
        {
            get => Curve.Frequency;
            set => Curve.Frequency = value;
        }

        protected override void SetCurveFilter(int filterId) => Curve.SetFilterById(filterId);
    }

    /// <summary>
    /// Low-pass side of an output crossover.
    /// </summary>
    public sealed class LowPassXOverFilterViewModel : XOverPassFilterViewModelBase
    {
        public LowPassXOverFilterViewModel(XOverPassConfig subject, XOverLowPassFilterCurveViewModel curve, FilterSelectionPaletteViewModel palette, string oemId, bool readOnly)
            : base(subject, curve, palette, oemId, readOnly)
        {
            Curve = curve;
        }

        public XOverLowPassFilterCurveViewModel Curve { get; }

        public override FrequencyResponseCollection FrequencyResponse => Curve.FrequencyResponse;

        public override IDialBehaviourCursorProvider FrequencyDialCursor => Curve.FrequencyDialCursor;

        protected override double CurveFrequency
        {
            get => Curve.Frequency;
            set => Curve.Frequency = value;
        }

        protected override void SetCurveFilter(int filterId) => Curve.SetFilterById(filterId);
    }
}
