/*
 * Drives a draggable FIR high shelf curve on an input, with an on/off switch layered over
 * quantised frequency and gain. The Frequency and Gain setters snap their input through filter
 * providers and act only when the index changes: they move the dial cursor, recompute the
 * response, raise EqPointAltered carrying the current IsEnabled, then raise a property change. The
 * response is evaluated through Calculator with _firSlope as the slope only while the curve is
 * both visible and enabled, and is flattened otherwise. Register hooks FrequencyResponse.Altered
 * so alterations rebuild the polyline on the dispatcher. IsFlat parks the gain at quantised zero
 * and brings it back, but only while enabled.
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

    /// <summary>
    /// Event attributes informing of an alteration of <see cref="InputFirHighShelfEqCurveViewModel"/> by
    /// mouse.
    /// </summary>
    public sealed class InputFirHighShelfCurveEqPointAlteredEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether <see cref="InputFirHighShelfEqCurveViewModel.IsEnabled" />
        /// has changed.
        /// </summary>
        public bool IsEnabledAltered { get; set; }

        /// <summary>
        /// Gets a value indicating whether <see cref="InputFirHighShelfEqCurveViewModel.IsEnabled" />
        /// is true or false.
        /// </summary>
        public bool IsEnabled { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether <see cref="InputFirHighShelfEqCurveViewModel.Frequency" />
        /// has changed.
        /// </summary>
        public bool IsFrequencyAltered { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether <see cref="InputFirHighShelfEqCurveViewModel.Gain" />
        /// has changed.
        /// </summary>
        public bool IsGainAltered { get; internal set; }

        /// <summary>
        /// Gets a value for <see cref="InputFirHighShelfEqCurveViewModel.Gain" />.
        /// </summary>
        public double Gain { get; internal set; }

        /// <summary>
        /// Gets a value for <see cref="InputFirHighShelfEqCurveViewModel.Frequency" />.
        /// </summary>
        public double Frequency { get; internal set; }
    }

    /// <summary>
    /// Exposes the artefacts of an automatic or manual user interaction with an
    /// input fir high shelf curve.
    /// </summary>
    [DebuggerDisplay("Input Fir High Shelf {Id}")]
    public sealed class InputFirHighShelfEqCurveViewModel : ResponseCurveBase, IChartUpdatable, IDragableCurveHandle, ICurveVisualState
    {
        /// <summary>
        /// Slope passed to every Calculator call; no public property exposes or changes it.
        /// </summary>
        internal IQuantisedDoubleValue _firSlope;

        internal IQuantisedDoubleValue _frequency;

        internal IQuantisedDoubleValue _gain;
        /// <summary>
        /// Gates evaluation in ComputeResponse, Update and the IsEnabled setter, and blocks IsFlat
        /// changes while false.
        /// </summary>
        internal bool _isEnabled;
        private CurveDragHandleLabel _curveLabel;
        private bool _isDisposed;
        private bool _isFlat;
        private bool _isVisible;
        /// <summary>
        /// Gain saved by IsFlat through the PreviousGain setter and snapped back when flatness is
        /// turned off.
        /// </summary>
        private double _previousGain;
        private readonly Polyline _actualCurve;
        /// <summary>
        /// Provides resting and focused fills and is told of gain changes so the focused fill can
        /// track them.
        /// </summary>
        private readonly CurveFillChangeNotificationProvider _magnitudeObserver;
        private readonly SolidColorBrush _focusedStrokeColor;
        private readonly SolidColorBrush _restingStrokeColor;

        internal InputFirHighShelfEqCurveViewModel(
            Polyline actualCurve,
            IEqCurveColors colors,
            FrequencyResponseCollection frequencyResponse,
            CurveFillChangeNotificationProvider magnitudeObserver)
        {
            _actualCurve = actualCurve;
            FrequencyResponse = frequencyResponse;
            _magnitudeObserver = magnitudeObserver;
            _focusedStrokeColor = colors.InputFocusStroke;
            _restingStrokeColor = colors.RestingStroke;

            // Frozen brushes are read-only and can be assigned from the dispatcher block in the
            // highlight members.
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
        /// Forwards MouseEnter as ShowGrabHandle; Dispose unhooks through _curveLabel, so it relies
        /// on Attach having run.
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
        public event EventHandler<InputFirHighShelfCurveEqPointAlteredEventArgs> EqPointAltered;

        public event EventHandler<MouseEventArgs> ShowGrabHandle;

        public IFilterCofficientsCalculator Calculator { get; internal set; }

        public override Shape Curve => _actualCurve;

        public CurveDragHandleLabel CurveLabel => _curveLabel;

        public double Frequency
        {
            get => _frequency.Value;
            set
            {
                var frequency = FrequencyFilter.Parse(value);
                // Besides a new index, the range item found for the new frequency must differ from
                // the current RangePoint by more than 0.01. If both snapped frequencies resolve to
                // the same range item, the setter leaves _frequency, the cursor and the response
                // as they are. Update applies no such threshold.
                if (_frequency.Index != frequency.Index
                    && Math.Abs(RangePoint.Frequency - ResponseRange.FindAfterOrDefault(frequency.Value).Frequency) > 0.01)
                {
                    _frequency = frequency;
                    // The calculator reads RangePoint.Frequency, so it is refreshed before
                    // ComputeResponse.
                    RangePoint = ResponseRange.FindAfterOrDefault(_frequency.Value);
                    FrequencyCursor.Index = frequency.Index;
                    ComputeResponse();
                    EqPointAltered?.Invoke(
                            this,
                            new InputFirHighShelfCurveEqPointAlteredEventArgs { IsEnabled = _isEnabled, IsFrequencyAltered = true, Gain = _gain.Value, Frequency = _frequency.Value });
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
                // A value that snaps to the current index is ignored entirely, with no recompute,
                // event or notification.
                if (_gain.Index != gain.Index)
                {
                    _gain = gain;
                    GainCursor.Index = gain.Index;
                    ComputeResponse();

                    EqPointAltered?.Invoke(
                        this,
                        new InputFirHighShelfCurveEqPointAlteredEventArgs { IsEnabled = _isEnabled, IsGainAltered = true, Gain = _gain.Value, Frequency = _frequency.Value });
                    base.RaisePropertyChanged();
                }
            }
        }

        public IDialBehaviourCursorProvider GainCursor { get; internal set; }

        public IFindNearestQuantisedDoubleValueProvider GainFilter { get; internal set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // SetProperty returns true only on a real change, so repeating the current value
                // raises nothing.
                if (SetProperty(ref _isEnabled, value))
                {
                    if (value && _isVisible)
                    {
                        // Enabling a visible curve evaluates the response with the stored values;
                        // as in ComputeResponse, a hidden curve stays flat.
                        var coefficientPair = Calculator.Calc(RangePoint.Frequency, _gain.Value, _firSlope.Value);
                        Application
                                .Current.Dispatcher
                                .Invoke(() => FrequencyResponse.Evaluate(coefficientPair));
                    }
                    else
                    {
                        // Disabling, or enabling a hidden curve, flattens on the calling thread.
                        // Unlike the evaluating branch, this path is not marshalled to the dispatcher.
                        FrequencyResponse.Flatten();
                    }

                    // Only IsEnabledAltered is flagged; the frequency and gain flags stay false
                    // while the current values ride along.
                    EqPointAltered?.Invoke(
                            this,
                            new InputFirHighShelfCurveEqPointAlteredEventArgs { IsEnabledAltered = true, IsEnabled = _isEnabled, Gain = _gain.Value, Frequency = _frequency.Value });
                }
            }
        }

        public bool IsFlat
        {
            get => _isFlat;
            set
            {
                // While disabled, the value is dropped and only a notification is raised, so
                // _isFlat and the gain stay unchanged.
                if (!IsEnabled)
                {
                    base.RaisePropertyChanged();
                }
                else if (value != _isFlat)
                {
                    if (value)
                    {
                        // Going through the PreviousGain setter raises its change notification as
                        // well.
                        PreviousGain = Gain;
                        var resetGain = GainFilter.Parse(0);
                        // If the gain already snaps to zero, nothing is recomputed, yet _isFlat
                        // still becomes true below.
                        if (_gain.Index != resetGain.Index)
                        {
                            GainCursor.Index = resetGain.Index;
                            _gain = resetGain;
                            OnFlatGainChanged();
                        }
                    }
                    else
                    {
                        // Restores the snapped saved gain, overriding any gain set while flat.
                        var gain = GainFilter.Parse(PreviousGain);
                        if (_gain.Index != gain.Index)
                        {
                            GainCursor.Index = gain.Index;
                            _gain = gain;
                            OnFlatGainChanged();
                        }
                    }

                    // Stored last, so IsFlat listeners see the gain already settled.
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
                // re-evaluates it only if the curve is also enabled.
                ComputeResponse();
            }
        }

        public double PreviousGain
        {
            get => _previousGain;
            set
            {
                SetProperty(ref _previousGain, value);
            }
        }

        public TwoPoleBiquadItem RangePoint { get; internal set; }

        internal FrequencyResponseItem FirstResponse { get; set; }

        internal FrequencyResponseItem LastResponse { get; set; }

        internal ResponseFreqRangeCollection ResponseRange { get; set; }

        /// <summary>
        /// Depends on the normalizer stored by Register, so it must not run before Register.
        /// </summary>
        public override void Normalize()
            => Application
                .Current.Dispatcher
                .Invoke(() => _actualCurve.Points = BuildPoints());

        /// <summary>
        /// Stores the coordinate mappers, hooks redraws on every alteration, and draws once right
        /// away.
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
            // Exact equality between raw drag coordinates and quantised values, so an off-grid
            // point counts as changed even if it snaps to the current index.
            var gainHasChanged = (_gain.Value != gain);
            var frequencyHasChanged = (_frequency.Value != frequency);
            if (gainHasChanged || frequencyHasChanged)
            {
                // The observer gets the raw gain, not the snapped one.
                _magnitudeObserver.Update(gain);

                // gainFilterArg is the snapped frequency and frequencyFilterArg the snapped gain;
                // an unchanged axis reuses its stored value.
                var gainFilterArg = frequencyHasChanged ? FrequencyFilter.Parse(frequency) : _frequency;
                var frequencyFilterArg = gainHasChanged ? GainFilter.Parse(gain) : _gain;
                if (frequencyHasChanged)
                {
                    // The range item is looked up without the 0.01 threshold used by the Frequency
                    // setter.
                    RangePoint = ResponseRange.FindAfterOrDefault(gainFilterArg.Value);
                }
                // Only IsEnabled is consulted here, not IsVisible.
                if (IsEnabled)
                {
                    var coefficientPair = Calculator.Calc(RangePoint.Frequency, frequencyFilterArg.Value, _firSlope.Value);
                    Application
                            .Current.Dispatcher
                            .Invoke(() => FrequencyResponse.Evaluate(coefficientPair));
                }
                else
                {
                    // Flattens on the calling thread, whereas ComputeResponse flattens through the
                    // dispatcher.
                    FrequencyResponse.Flatten();
                }

                // Fields and cursors are committed after the response is evaluated from the
                // pending values, then the event and the per-axis notifications follow.
                if (frequencyHasChanged)
                {
                    _frequency = gainFilterArg;
                    FrequencyCursor.Index = gainFilterArg.Index;
                }
                if (gainHasChanged)
                {
                    _gain = frequencyFilterArg;
                    GainCursor.Index = frequencyFilterArg.Index;
                }
                EqPointAltered?.Invoke(
                    this,
                    new InputFirHighShelfCurveEqPointAlteredEventArgs { IsEnabled = _isEnabled, IsGainAltered = gainHasChanged, IsFrequencyAltered = frequencyHasChanged, Gain = _gain.Value, Frequency = _frequency.Value });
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
            // Maps each response item from (log frequency, response) to a chart point.
            var points = new PointCollection(FrequencyResponse.Select(p => PointsNormalizer(p.LogFrequency, p.Response)));
            // Zero-response anchors at both ends, so the polyline's implicit closing edge runs
            // along the zero line and bounds the fill.
            points.Insert(0, PointsNormalizer(FirstResponse.LogFrequency, 0));
            points.Add(PointsNormalizer(LastResponse.LogFrequency, 0));
            return points;
        }

        private void ComputeResponse()
        {
            // Both flags are needed to evaluate. For example, a visible but disabled curve is
            // flattened, as is an enabled but hidden one.
            if (_isVisible && _isEnabled)
            {
                _magnitudeObserver.Update(_gain.Value);
                var coefficientPair = Calculator.Calc(RangePoint.Frequency, _gain.Value, _firSlope.Value);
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

        /// <summary>
        /// Shared tail of both IsFlat branches. Callers must set the cursor and _gain first,
        /// because this method recomputes from _gain and reports it.
        /// </summary>
        private void OnFlatGainChanged()
        {
            ComputeResponse();
            EqPointAltered?.Invoke(
                this,
                new InputFirHighShelfCurveEqPointAlteredEventArgs { IsEnabled = _isEnabled, IsGainAltered = true, Gain = _gain.Value, Frequency = _frequency.Value });
            base.RaisePropertyChanged(nameof(Gain));
        }

        private void CurveLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowGrabHandle?.Invoke(this, e);
        }

        /// <summary>
        /// The null-conditionals make this a no-op when there is no Application or dispatcher.
        /// </summary>
        private void FrequencyResponse_Altered(object sender, EventArgs e)
            => Application
                .Current
                ?.Dispatcher
                ?.Invoke(() => _actualCurve.Points = BuildPoints());

        protected override void Dispose(bool disposing)
        {
            // A repeated Dispose skips the unhooking but still calls base.Dispose.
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
        /// Seeds the observer with the current gain before hooking it, then sets fill and stroke
        /// together on the dispatcher. Each call adds one handler.
        /// </summary>
        void ICurveVisualState.ShowHightlight()
        {
            _magnitudeObserver.Initialize(_gain.Value);
            _magnitudeObserver.BrushChanged += MagnitudeObserver_Changed;
            Application
                .Current.Dispatcher
                .Invoke(() =>
                {
                    _actualCurve.Fill = _magnitudeObserver.InputFocusFill;
                    _actualCurve.Stroke = _focusedStrokeColor;
                });
        }

        void ICurveVisualState.RemoveHightlight()
        {
            // After unhooking, observer brush changes no longer touch the fill.
            _magnitudeObserver.BrushChanged -= MagnitudeObserver_Changed;

            Application
                .Current.Dispatcher
                .Invoke(() =>
                {
                    _actualCurve.Fill = _magnitudeObserver.RestingFill;
                    _actualCurve.Stroke = _restingStrokeColor;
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
