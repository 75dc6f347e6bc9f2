/*
 * Keeps a draggable high shelf EQ curve in step with quantised frequency, gain and slope values
 * and with a WPF Polyline. The Frequency, Gain and Slope setters each snap their input through a
 * filter provider to an indexed quantised value. They act only when that index changes: they move
 * the matching dial cursor, recompute the response through Calculator and FrequencyResponse, then
 * raise EqPointAltered and a property change. Register stores the point normalizer that
 * BuildPoints needs and hooks FrequencyResponse.Altered, so every later alteration redraws the
 * polyline on the UI dispatcher. The internally set collaborators (filters, cursors, Calculator,
 * ResponseRange, First/LastResponse) are dereferenced without checks, so they must be assigned
 * before any setter or Update runs.
 */
#nullable disable
namespace Daltetia.Tune.Charting.Curves
{
    using Daltetia.Core.Behaviors;
    using Daltetia.Data;
    using Daltetia.Graphing.Services;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    [DebuggerDisplay("High Shelf EQ {Id}")]
    public sealed class HighShelfEqCurveViewModel : ResponseCurveBase, IChartUpdatable, IDragableCurveHandle, ICurveVisualState
    {
        /// <summary>
        /// Setters compare Index to detect a real change, while Value is what the property returns
        /// and what events carry.
        /// </summary>
        internal IQuantisedDoubleValue _frequency;
        internal IQuantisedDoubleValue _gain;
        private CurveDragHandleLabel _curveLabel;
        internal IQuantisedDoubleValue _slope;
        private bool _isDisposed;
        private bool _isFlat;
        private bool _isVisible;
        /// <summary>
        /// Gain saved when IsFlat turns on and snapped back into place when it turns off.
        /// </summary>
        private double _previousGain;
        /// <summary>
        /// Supplies the resting and focused fill brushes, and is told of gain changes so the
        /// focused fill can follow the magnitude.
        /// </summary>
        private readonly CurveFillChangeNotificationProvider _magnitudeObserver;
        private readonly Polyline _actualCurve;
        private readonly SolidColorBrush _focusedStrokeColor;
        private readonly SolidColorBrush _restingStrokeColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="HighShelfEqCurveViewModel" />
        /// class.
        /// </summary>
        /// <param name="actualCurve">The shape which renders the curve.</param>
        /// <param name="colors">Stroke colour resources.</param>
        /// <param name="frequencyResponse">
        /// Object which helps to calculate the high shelf curve's frequency response
        /// </param>
        /// <param name="magnitudeObserver">Observes changes of the curve.</param>
        internal HighShelfEqCurveViewModel(
            Polyline actualCurve,
            IEqCurveColors colors,
            FrequencyResponseCollection frequencyResponse,
            CurveFillChangeNotificationProvider magnitudeObserver)
        {
            _magnitudeObserver = magnitudeObserver;
            _actualCurve = actualCurve;
            FrequencyResponse = frequencyResponse;
            _focusedStrokeColor = colors.InputFocusStroke;
            _restingStrokeColor = colors.RestingStroke;

            // Freezing makes both brushes read-only, so they can later be assigned as Stroke from
            // whichever thread calls the highlight members.
            Application
                .Current.Dispatcher
                .Invoke(() =>
                {
                    _restingStrokeColor.Freeze();
                    _focusedStrokeColor.Freeze();
                    _actualCurve.Fill = magnitudeObserver.RestingFill;
                });
        }

        /// <summary>
        /// Forwards the label's MouseEnter as ShowGrabHandle; Dispose unhooks through _curveLabel,
        /// so it relies on Attach having run.
        /// </summary>
        public void Attach(CurveDragHandleLabel handle)
        {
            _curveLabel = handle;
            handle.MouseEnter += CurveLabel_MouseEnter;
        }

        public FrequencyResponseCollection FrequencyResponse { get; }

        /// <summary>
        /// Occurs in response to altering of the curve's point by mouse movement
        /// over the UI.
        /// </summary>
        public event EventHandler<ShelfCurveEqPointAlteredEventArgs> EqPointAltered;

        public event EventHandler<MouseEventArgs> ShowGrabHandle;

        public IFilterCofficientsCalculator Calculator { get; internal set; }

        public override Shape Curve => _actualCurve;

        public CurveDragHandleLabel CurveLabel => _curveLabel;

        public double Frequency
        {
            get => _frequency.Value;
            set
            {
                // Parse snaps to the nearest quantised value. If two inputs snap to the same
                // index, setting the second while the first is current does nothing at all: no
                // recompute, no event and no notification.
                var frequency = FrequencyFilter.Parse(value);
                if (_frequency.Index != frequency.Index)
                {
                    _frequency = frequency;
                    // RangePoint is refreshed before ComputeResponse because the calculator is fed
                    // RangePoint.Frequency, not the quantised frequency itself.
                    RangePoint = ResponseRange.FindAfterOrDefault(_frequency.Value);
                    FrequencyCursor.Index = frequency.Index;
                    ComputeResponse();
                    // Only IsFrequencyAltered is flagged, and Slope stays at its default in these
                    // args.
                    EqPointAltered?.Invoke(
                        this,
                        new ShelfCurveEqPointAlteredEventArgs { IsFrequencyAltered = true, Gain = _gain.Value, Frequency = _frequency.Value });
                    base.RaisePropertyChanged();
                }
            }
        }

        public IDialBehaviourCursorProvider FrequencyCursor { get; internal set; }

        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; internal set; }

        public double Gain
        {
            get => _gain.Value;
            set
            {
                var gain = GainFilter.Parse(value);
                if (_gain.Index != gain.Index)
                {
                    _gain = gain;
                    GainCursor.Index = gain.Index;
                    ComputeResponse();

                    EqPointAltered?.Invoke(
                        this,
                        new ShelfCurveEqPointAlteredEventArgs { IsGainAltered = true, Gain = _gain.Value, Frequency = _frequency.Value });
                    base.RaisePropertyChanged();
                }
            }
        }

        public IDialBehaviourCursorProvider GainCursor { get; internal set; }

        public IFindNearestQuantisedDoubleValueProvider GainFilter { get; internal set; }

        public bool IsFlat
        {
            get => _isFlat;
            set
            {
                // Setting the current value again does nothing, so PreviousGain is not overwritten
                // by a repeated true.
                if (value != _isFlat)
                {
                    if (value)
                    {
                        // Writes the field directly, so no PreviousGain change notification is
                        // raised here.
                        _previousGain = Gain;
                        var resetGain = GainFilter.Parse(0);
                        // If the gain already snaps to zero, nothing is recomputed, but _isFlat
                        // still flips below.
                        if (_gain.Index != resetGain.Index)
                        {
                            // The quantised gain and the cursor change here, the response is
                            // recomputed, and EqPointAltered and a Gain change notification are
                            // raised.
                            GainCursor.Index = resetGain.Index;
                            _gain = resetGain;
                            ComputeResponse();
                            EqPointAltered?.Invoke(
                                this,
                                new ShelfCurveEqPointAlteredEventArgs { IsGainAltered = true, Gain = _gain.Value, Frequency = _frequency.Value });
                            base.RaisePropertyChanged(nameof(Gain));
                        }
                    }
                    else
                    {
                        // Restores the snapped saved gain, which overwrites any gain set while the
                        // curve was flat.
                        var gain = GainFilter.Parse(_previousGain);
                        if (_gain.Index != gain.Index)
                        {
                            GainCursor.Index = gain.Index;
                            _gain = gain;
                            ComputeResponse();
                            EqPointAltered?.Invoke(
                                this,
                                new ShelfCurveEqPointAlteredEventArgs { IsGainAltered = true, Gain = _gain.Value, Frequency = _frequency.Value });
                            base.RaisePropertyChanged(nameof(Gain));
                        }
                    }

                    // Stored last, so IsFlat listeners see the gain already reset or restored.
                    SetProperty(ref _isFlat, value);
                }
            }
        }

        public override bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);

                // Runs even when the value is unchanged. Hiding flattens the response, and showing
                // re-evaluates it from the stored values.
                ComputeResponse();
            }
        }

        public double PreviousGain
        {
            get => _previousGain;
            set
            {
                // Unlike IsFlat, this path raises a change notification for PreviousGain.
                SetProperty(ref _previousGain, value);
            }
        }

        public TwoPoleBiquadItem RangePoint { get; internal set; }

        public double Slope
        {
            get => _slope.Value;
            set
            {
                var slope = SlopeFilter.Parse(value);
                if (_slope.Index != slope.Index)
                {
                    _slope = slope;
                    SlopeCursor.Index = slope.Index;
                    ComputeResponse();

                    // Only this setter and Update fill Slope in the event args.
                    EqPointAltered?.Invoke(
                        this,
                        new ShelfCurveEqPointAlteredEventArgs { IsSlopeAltered = true, Slope = _slope.Value, Frequency = _frequency.Value, Gain = _gain.Value });
                    base.RaisePropertyChanged();
                }
            }
        }

        public IDialBehaviourCursorProvider SlopeCursor { get; internal set; }

        public IFindNearestQuantisedDoubleValueProvider SlopeFilter { get; internal set; }

        internal FrequencyResponseItem FirstResponse { get; set; }

        internal FrequencyResponseItem LastResponse { get; set; }

        internal ResponseFreqRangeCollection ResponseRange { get; set; }

        public override void Normalize()
            => Application
                .Current.Dispatcher
                .Invoke(() => _actualCurve.Points = BuildPoints());

        /// <summary>
        /// Stores the coordinate mappers, hooks redraws, and draws once immediately. Normalize
        /// cannot build points before this runs.
        /// </summary>
        public override void Register(Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator)
        {
            PointsNormalizer = normalizer;
            InversePointCalculator = inversePointCalculator;
            FrequencyResponse.Altered += FrequencyResponse_Altered;
            Normalize();
        }

        public override void Update(Point point)
            => Update(point.X, point.Y);

        public override void Update(double frequency, double gain)
        {
            // Raw chart coordinates are compared with quantised values by exact equality. A
            // dragged point off the quantisation grid therefore counts as changed even when it
            // snaps to the current index, and the event still fires.
            var gainHasChanged = (_gain.Value != gain);
            var frequencyHasChanged = (_frequency.Value != frequency);
            if (gainHasChanged || frequencyHasChanged)
            {
                // The observer receives the raw, unsnapped gain.
                _magnitudeObserver.Update(gain);

                // gainFilterArg holds the snapped frequency and frequencyFilterArg the snapped
                // gain. An axis that did not change reuses its stored value.
                var gainFilterArg = frequencyHasChanged ? FrequencyFilter.Parse(frequency) : _frequency;
                var frequencyFilterArg = gainHasChanged ? GainFilter.Parse(gain) : _gain;
                if (frequencyHasChanged)
                {
                    RangePoint = ResponseRange.FindAfterOrDefault(gainFilterArg.Value);
                }
                // Coefficients come from the pending values before the fields are committed.
                // Unlike ComputeResponse, this path evaluates without checking IsVisible.
                var coefficientPair = Calculator.Calc(RangePoint.Frequency, frequencyFilterArg.Value, _slope.Value);
                Application
                    .Current.Dispatcher
                    .Invoke(() => FrequencyResponse.Evaluate(coefficientPair));

                // Fields and cursors are committed only after evaluation, then one event carries
                // both flags and Slope, then one notification is raised per changed axis.
                if (frequencyHasChanged)
                {
                    FrequencyCursor.Index = gainFilterArg.Index;
                    _frequency = gainFilterArg;
                }
                if (gainHasChanged)
                {
                    GainCursor.Index = frequencyFilterArg.Index;
                    _gain = frequencyFilterArg;
                }

                EqPointAltered?.Invoke(
                    this,
                    new ShelfCurveEqPointAlteredEventArgs { IsGainAltered = gainHasChanged, IsFrequencyAltered = frequencyHasChanged, Gain = _gain.Value, Frequency = _frequency.Value, Slope = _slope.Value });
                if (frequencyHasChanged)
                {
                    base.RaisePropertyChanged(nameof(Frequency));
                }
                if (gainHasChanged)
                {
                    base.RaisePropertyChanged(nameof(Gain));
                }
            }
        }

        private PointCollection BuildPoints()
        {
            // Each response item is mapped from (log frequency, response) to a chart point by the
            // normalizer from Register.
            var points = new PointCollection(FrequencyResponse.Select(p => PointsNormalizer(p.LogFrequency, p.Response)));

            // Zero-response anchors at both ends: a Polyline's fill closes from the last point
            // back to the first, so the filled area is bounded along the zero line.
            points.Insert(0, PointsNormalizer(FirstResponse.LogFrequency, 0));
            points.Add(PointsNormalizer(LastResponse.LogFrequency, 0));
            return points;
        }

        private void ComputeResponse()
        {
            // A visible curve is evaluated from the stored quantised gain and slope at
            // RangePoint.Frequency. A hidden one is flattened, and both go through the dispatcher.
            if (_isVisible)
            {
                _magnitudeObserver.Update(_gain.Value);
                var coefficientPair = Calculator.Calc(RangePoint.Frequency, _gain.Value, _slope.Value);
                Application
                    .Current.Dispatcher
                    .Invoke(() => FrequencyResponse.Evaluate(coefficientPair));
            }
            else
            {
                Application
                    .Current.Dispatcher
                    .Invoke(FrequencyResponse.Flatten);
            }
        }

        private void CurveLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowGrabHandle?.Invoke(this, e);
        }

        /// <summary>
        /// The null-conditionals make this a no-op when there is no Application or dispatcher,
        /// unlike the other dispatcher calls.
        /// </summary>
        private void FrequencyResponse_Altered(object sender, EventArgs e)
       => Application
            .Current
            ?.Dispatcher
            ?.Invoke(() => _actualCurve.Points = BuildPoints());

        protected override void Dispose(bool disposing)
        {
            // A repeated Dispose skips the unhooking but still reaches base.Dispose.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    FrequencyResponse.Altered -= FrequencyResponse_Altered;
                    _curveLabel.MouseEnter -= CurveLabel_MouseEnter;
                    _magnitudeObserver.BrushChanged -= MagnitudeObserver_Changed;
                }

                _isDisposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stroke is set on the calling thread, and each call adds one BrushChanged handler.
        /// </summary>
        void ICurveVisualState.ShowHightlight()
        {
            _actualCurve.Stroke = _focusedStrokeColor;
            _magnitudeObserver.Initialize(_gain.Value);
            _magnitudeObserver.BrushChanged += MagnitudeObserver_Changed;
            Application
                .Current.Dispatcher
                .Invoke(() => _actualCurve.Fill = _magnitudeObserver.InputFocusFill);
        }

        void ICurveVisualState.RemoveHightlight()
        {
            // Unhooking stops brush changes from replacing the fill once the curve is back at
            // rest.
            _actualCurve.Stroke = _restingStrokeColor;
            _magnitudeObserver.BrushChanged -= MagnitudeObserver_Changed;
            Application
                .Current.Dispatcher
                .Invoke(() =>
                {
                    _actualCurve.Fill = _magnitudeObserver.RestingFill;
                });
        }

        private void MagnitudeObserver_Changed(object sender, CurveFillChangedEventArg e)
        {
            // While highlighted, the fill follows each brush the observer publishes.
            Application
                .Current.Dispatcher
                .Invoke(() =>
                {
                    _actualCurve.Fill = e.InputFocusBrush;
                });
        }

        public Brush FocusedStrokeColor => _focusedStrokeColor;
    }
}
