using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Tune.Charting.Curves
{
    /// <summary>
    /// Ornament for xover high-pass filter response curve.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("High Pass XOver {Id} Filter: {_frequency,nq}Hz Out: {IsOut,nq}  Out Freq:{OutFrequency,nq}Hz {Filter.Group,nq}/{Filter.Name,nq}")]
    public sealed class XOverHighPassFilterCurveViewModel : ResponseCurveBase, IChartUpdatable, IDragableCurveHandle, ICurveVisualState
    {
        private readonly PointCollection _emptyPoints;
        internal ISupportedFilter _filter;
        internal IQuantisedDoubleValue _frequency;
        internal bool _isOut;
        internal double _outFrequency;
        private readonly Polyline _actualCurve;
        private CurveDragHandleLabel _curveLabel;
        private readonly SharedXoverCurveColors _curveColors;
        private readonly LinearGradientBrush _focusedFill;
        private bool _isDisposed;
        internal TwoPoleBiquadItem _rangePoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="XOverHighPassFilterCurveViewModel"/> class.
        /// </summary>
        /// <param name="actualCurve"></param>
        /// <param name="focusedFill"></param>
        /// <param name="colors"></param>
        internal XOverHighPassFilterCurveViewModel(Polyline actualCurve,
            LinearGradientBrush focusedFill,
            SharedXoverCurveColors colors)
        {
            _emptyPoints = new PointCollection();
            _actualCurve = actualCurve;
            _curveColors = colors;
            _focusedFill = focusedFill;
        }
        /// <summary>
        /// Fired prior to the user seeing the curve drag handle
        /// </summary>
        public event EventHandler<MouseEventArgs> ShowGrabHandle;
        /// <summary>
        /// Gets or Sets the underlying coefficients calculator.
        /// </summary>
        public XoverCoefficientsCalculator Calculator { get; internal set; }
        /// <summary>
        /// Gets the response curve represented by this instance.
        /// </summary>
        public override Shape Curve => _actualCurve;
        /// <summary>
        /// Gets or Sets the low-opacity solid color of this instance.
        /// </summary>
        public SolidColorBrush CurveColor { get; internal set; }
        /// <summary>
        /// Gets or Sets the high-opacity solid color of this instance.
        /// </summary>
        public SolidColorBrush CurveColorHighOpacity { get; internal set; }
        /// <summary>
        /// Gets the <see cref="CurveDragHandleLabel"/>, associated with this instance.
        /// </summary>
        public CurveDragHandleLabel CurveLabel => _curveLabel;
        /// <summary>
        /// Gets or Sets the <see cref="ISupportedFilter"/> information associated with this instance.
        /// </summary>
        public ISupportedFilter Filter
        {
            get => _filter;
            set
            {
                if (SetProperty(ref _filter, value))
                {
                    ComputeResponse();
                }
            }
        }
        /// <summary>
        /// Gets or Sets the frequency [<c>double.Hz</c>], and updates the associated <see cref="FrequencyDialCursor"/>.
        /// </summary>
        public double Frequency
        {
            get { return _frequency.Value; }
            set
            {
                var frequency = FrequencyFilter.Parse(value);
                if (_frequency.Index != frequency.Index)
                {
                    _frequency = frequency;
                    _rangePoint = ResponseRange.FindAfterOrDefault(_frequency.Value);
                    // The curve is "out" when the snapped range frequency is at or below the
                    // cut-off. For example, with _outFrequency 20 a range point of 20 Hz is out,
                    // and 21 Hz is in.
                    var outPointAltered = _rangePoint.Frequency <= _outFrequency;
                    var stateAltered = _isOut != outPointAltered;
                    // _isOut is updated before ComputeResponse, which flattens an out curve
                    // instead of evaluating it.
                    _isOut = outPointAltered;
                    FrequencyDialCursor.Index = frequency.Index; //Value is always set first.
                    ComputeResponse();
                    RaisePropertyChanged();
                    // IsOut has no setter and is only notified when this set actually flips its
                    // state.
                    if (stateAltered) { RaisePropertyChanged(nameof(IsOut)); }
                }
            }
        }
        /// <summary>
        /// Gets or Sets the dial-behavior cursor for the frequency feature of this instance.
        /// </summary>
        public IDialBehaviourCursorProvider FrequencyDialCursor { get; internal set; }
        /// <summary>
        /// Gets or Sets the <see cref="IFindNearestQuantisedDoubleValueProvider"/> for the frequency feature of this instance, used in discretising the underlying frequency
        /// value, based on the current device the client has selected.
        /// </summary>
        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; internal set; }
        /// <summary>
        /// Gets or Sets the <see cref="FrequencyResponseCollection"/> of this instance.
        /// </summary>
        public FrequencyResponseCollection FrequencyResponse { get; internal set; }
        /// <summary>
        /// Gets a value that indicates whether the high-pass curve is virtually-silenced (<c>true</c>), or not (<c>false</c>).
        /// </summary>
        public bool IsOut => _isOut;
        /// <summary>
        /// Gets or Sets an indicator of whether or not to show/compute the underlying curve.
        /// </summary>
        public override bool IsVisible { get; set; }
        /// <summary>
        /// Gets the supported amplitude (<see cref="Filter"/>) defintions for this instance.
        /// </summary>
        public IReadOnlyList<ISupportedFilter> SupportedFilters { get; internal set; }
        /// <summary>
        /// Gets or Sets the individual-item cursor, across <see cref="SupportedFilters"/>.
        /// </summary>
        public IndexedDialCursorProvider<ISupportedFilter> SupportedFiltersCursor { get; internal set; }
        internal FrequencyResponseItem FirstResponse { get; set; }
        internal FrequencyResponseItem LastResponse { get; set; }
        internal ResponseFreqRangeCollection ResponseRange { get; set; }

        /// <summary>
        /// Builds the points collection for the underlying polyline.
        /// </summary>
        /// <returns></returns>
        public PointCollection BuildPoints()
        {
            // Points below MinResponse are dropped, so an out or deeply attenuated curve may draw
            // nothing. An empty result returns the shared empty collection.
            var vals = FrequencyResponse.Where(i => i.Response >= MinResponse).ToList(); //Below the 'MinResponse' threshold, we don't need to compute or 
                                                                                         //graph those values, since they are virtually silenced.
            if (!vals.Any()) { return _emptyPoints; }
            var collection = new PointCollection(vals.Select(p => PointsNormalizer(p.LogFrequency, p.Response)));
            // First and last are taken from the filtered points, so the closing anchors sit at the
            // visible ends and not at the chart edges.
            FirstResponse = vals.First();
            LastResponse = vals.Last();
            // The polygon is closed down to MinResponse, not 0, so the fill ends at the chart
            // floor.
            collection.Insert(0, PointsNormalizer(FirstResponse.LogFrequency, MinResponse));
            collection.Add(PointsNormalizer(LastResponse.LogFrequency, MinResponse));
            return collection;
        }
        /// <summary>
        /// Attaches the supplied <paramref name="handle"/> to the view-model.
        /// </summary>
        /// <param name="handle"></param>
        public void Attach(CurveDragHandleLabel handle)
        {
            _curveLabel = handle;
            handle.MouseEnter += CurveLabel_MouseEnter;
        }
        /// <summary>
        /// Normalizes the points of this instance to the specified chart dimensions.
        /// </summary>
        public override void Normalize() => Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints());
        /// <summary>
        /// Registers the specified parameters for this instance.
        /// </summary>
        /// <param name="normalizer"></param>
        /// <param name="inversePointCalculator"></param>
        public override void Register(System.Func<double, double, System.Windows.Point> normalizer, System.Func<Point, Point> inversePointCalculator)
        {
            PointsNormalizer = normalizer;
            InversePointCalculator = inversePointCalculator;
            Normalize();
        }
        /// <summary>
        /// Sets the underlying <see cref="Filter"/> to the <see cref="ISupportedFilter"/> object with the supplied <paramref name="filterId"/>,
        /// if any.
        /// </summary>
        /// <param name="filterId"></param>
        public void SetFilterById(int filterId)
        {
            // The filter is matched by device value, and the first match wins if several share
            // one. No match throws rather than leaving Filter unchanged.
            var filter = SupportedFilters.FirstOrDefault(i => i.DeviceValue == filterId);
            Filter = filter ?? throw new System.InvalidOperationException(Properties.Resources.XOverFilterMissingExMsg);
        }
        /// <summary>
        /// Do not use.
        /// </summary>
        public override void Update(Point point) => throw new System.NotSupportedException(Properties.Resources.NotRequiredForXOverExMsg);
        /// <summary>
        /// Updates the current instance with the supplied coordinates.
        /// </summary>
        /// <param name="frequency">The frequency value.</param>
        /// <param name="gain">The gain value.</param>
        public override void Update(double frequency, double gain)
        {
            // The raw value is compared, but Frequency snaps it and ignores same-step changes, so
            // the gain argument is never used.
            var frequencyAltered = _frequency.Value != frequency;
            if (frequencyAltered)
            {
                Frequency = frequency;
            }
        }
        internal void ComputeResponse()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_isOut)
                {
                    FrequencyResponse.Flatten();
                }
                else
                {
                    // _isOut is always false in this branch, and the trailing 0 is passed as-is.
                    // _filter and _rangePoint must already be set.
                    var coeffs = Calculator.Calc((XoverShape)_filter.DeviceValue, true, _isOut, _rangePoint.Frequency, 0);
                    FrequencyResponse.Evaluate(coeffs);
                }
            });
        }
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _curveLabel.MouseEnter -= CurveLabel_MouseEnter;
                    // Nulling the collection makes any later ComputeResponse or BuildPoints on
                    // this instance throw.
                    FrequencyResponse = null;   //The collection of response items.
                }
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }

        private void CurveLabel_MouseEnter(object sender, MouseEventArgs e) => ShowGrabHandle?.Invoke(this, e);

        void ICurveVisualState.ShowHightlight()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _actualCurve.Fill = _focusedFill;
                _actualCurve.Stroke = _curveColors.FocusedStrokeColor;
            });
        }

        void ICurveVisualState.RemoveHightlight()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _actualCurve.Fill = _curveColors.RestingFill;
                _actualCurve.Stroke = _curveColors.RestingStrokeColor;
            });
        }

        public Brush FocusedStrokeColor => _curveColors.FocusedStrokeColor;
    }
}
