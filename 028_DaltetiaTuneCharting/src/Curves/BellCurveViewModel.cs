using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using MahApps.Metro.Controls;

using Daltetia.Core.Behaviors;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Session;

using BindableBase = Prism.Mvvm.BindableBase;

namespace Daltetia.Tune.Charting.Curves
{
    /// <summary>
    /// Represents the view-viewmodel for a bell curve.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Bell Curve {Id}")]
    public sealed class BellCurveViewModel : ResponseCurveBase, IChartUpdatable, IDragableCurveHandle, ICurveVisualState
    {
        /// <summary>
        /// Currently the All Pass filter representation is set to 0(db) filter gain.  Makes for easier code,
        /// since the <see cref="GainFilter"/> will parse to a correct value.  This constant could have been 
        /// hard-coded into this class, but by using a constant the code is self documenting
        /// </summary>
        public const double AllPassFilterGainPosition = 0;

        /// <summary>
        /// Quantised value and its step index; setters compare Index, not Value, so a new value
        /// that snaps to the same device step changes nothing and raises no event.
        /// </summary>
        internal IQuantisedDoubleValue _frequency;
        internal IQuantisedDoubleValue _gain;
        internal IQuantisedDoubleValue _width;
        private readonly Polyline _actualCurve;
        private readonly SolidColorBrush _focusedStrokeColor;
        private readonly SolidColorBrush _restingStrokeColor;
        private readonly BandwidthDisplayConverter _bandwidthDisplayConverter;
        private readonly BellCurveAllPassFilterCofficientsCalculator _afpCoeffsCalc;
        private CurveDragHandleLabel _curveLabel;
        private bool _isAllPassFilterMode;
        private bool _isDisposed;
        private bool _isFlat;
        private bool _isVisible;
        private double _previousAllPassGain;
        private double _previousGain;
        private readonly CurveFillChangeNotificationProvider _magnitudeObserver;

        /// <summary>
        /// Initializes a new instance of the <see cref="BellCurveViewModel"/> class.
        /// </summary>
        /// <param name="actualCurve"></param>
        /// <param name="colors"></param>
        /// <param name="frequencyResponse"></param>
        /// <param name="magnitudeObserver"></param>
        internal BellCurveViewModel(Polyline actualCurve, IEqCurveColors colors,
            FrequencyResponseCollection frequencyResponse, CurveFillChangeNotificationProvider magnitudeObserver)
        {
            // The all-pass calculator is built here, but the bell Calculator is assigned from
            // outside; ComputeResponse and Update need both, and Calculator must be set before the
            // curve becomes visible or is dragged.
            _afpCoeffsCalc = new BellCurveAllPassFilterCofficientsCalculator(new BiquadConformalMapFactory() );
            FrequencyResponse = frequencyResponse;
            _magnitudeObserver = magnitudeObserver;
            _actualCurve = actualCurve;
            _focusedStrokeColor = colors.InputFocusStroke;
            _restingStrokeColor = colors.RestingStroke;
            _bandwidthDisplayConverter = new BandwidthDisplayConverter();
            // Brushes are frozen and the fill assigned on the UI thread, because the view-model
            // can be built off it. Frozen brushes can then be read from any thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _focusedStrokeColor.Freeze();
                _restingStrokeColor.Freeze();
                _actualCurve.Fill = magnitudeObserver.RestingFill;
            });
            // Static event: the subscription holds this instance alive until Dispose removes it.
            CurrentSessionConfiguration.StaticPropertyChanged += CurrentSessionConfiguration_StaticPropertyChanged;
        }

        /// <summary>
        /// Attaches the supplied <paramref name="handle"/> to the view-model.
        /// </summary>
        /// <param name="handle"></param>
        public void Attach(CurveDragHandleLabel handle)
        {
            // Only one handle is tracked. A second Attach call replaces the field but leaves the
            // first handle's MouseEnter subscription in place, and Dispose only unsubscribes the
            // latest handle.
            _curveLabel = handle;
            handle.MouseEnter += CurveLabel_MouseEnter;
        }
        /// <summary>
        /// Gets the current fequency response of this instance.
        /// </summary>
        public FrequencyResponseCollection FrequencyResponse { get; }
        /// <summary>
        /// Fires whenever an eq point parameter is changed.
        /// </summary>
        public event EventHandler<BellCurveEqPointAlteredEventArgs> EqPointAltered;
        /// <summary>
        /// Fired prior to the user seeing the curve drag handle
        /// </summary>
        public event EventHandler<MouseEventArgs> ShowGrabHandle;
        /// <summary>
        /// Gets the polyline representing the curve.
        /// </summary>
        public override Shape Curve => _actualCurve;
        /// <summary>
        /// Gets the color of the tepid line associated with the current curve.
        /// </summary>
        public Brush FocusedStrokeColor => _focusedStrokeColor;
        /// <summary>
        /// Gets the associated <see cref="CurveDragHandleLabel"/>.
        /// </summary>
        public CurveDragHandleLabel CurveLabel => _curveLabel;

        /// <summary>
        /// Gets or Sets the frequency [<c>double.Hz</c>], and updates the associated <see cref="FrequencyCursor"/>.
        /// </summary>
        public double Frequency
        {
            get { return _frequency.Value; }
            set
            {
                // Snap the requested value to the nearest device step first. Nothing below runs if
                // the snapped step equals the current one, even when the raw value differs.
                var frequency = FrequencyFilter.Parse(value);
                if (_frequency.Index != frequency.Index)
                {
                    _frequency = frequency;
                    // RangePoint must move before ComputeResponse, which reads
                    // RangePoint.Frequency rather than _frequency.
                    RangePoint = ResponseRange.FindAfterOrDefault(_frequency.Value);
                    // The field is assigned before the cursor index, so any cursor callback that
                    // reads Frequency sees the new value.
                    FrequencyCursor.Index = frequency.Index;    //Value is always set first.
                    // The response is recomputed before EqPointAltered fires, so listeners see a
                    // curve that already matches the event's values.
                    ComputeResponse();
                    EqPointAltered?.Invoke(this, new BellCurveEqPointAlteredEventArgs
                    {
                        IsAllPassFilterMode = IsAllPassFilterMode,
                        Gain = _gain.Value,
                        IsFrequencyAltered = true,
                        Frequency = _frequency.Value,
                        Width = _width.Value
                    });
                    RaisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or Sets the dial-behavior cursor for the frequency feature of this instance.
        /// </summary>
        public IDialBehaviourCursorProvider FrequencyCursor { get; internal set; }
        /// <summary>
        /// Gets or Sets the <see cref="IFindNearestQuantisedDoubleValueProvider"/> for the frequency feature of this instance, used in discretising the underlying frequency
        /// value, based on the current device the client has selected.
        /// </summary>
        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; internal set; }
        /// <summary>
        /// Gets or Sets the gain [<c>double.dB</c>], and updates the associated <see cref="GainCursor"/>.
        /// </summary>
        public double Gain
        {
            get { return _gain.Value; }
            set
            {
                // Same snapping rule as Frequency: a change is detected by step index, so an equal
                // index is a no-op.
                var gain = GainFilter.Parse(value);
                if (_gain.Index != gain.Index)
                {
                    // Here the cursor index is set before _gain is assigned, the reverse of
                    // Frequency and Width. A cursor callback that reads Gain at this point still
                    // gets the old value.
                    GainCursor.Index = gain.Index;  //Value is always set first.
                    _gain = gain;
                    ComputeResponse();
                    EqPointAltered?.Invoke(this, new BellCurveEqPointAlteredEventArgs
                    {
                        IsAllPassFilterMode = _isAllPassFilterMode,
                        IsGainAltered = true,
                        Gain = _gain.Value,
                        Frequency = _frequency.Value,
                        Width = _width.Value
                    });
                    RaisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or Sets the dial-behavior cursor for the gain feature of this instance.
        /// </summary>
        public IDialBehaviourCursorProvider GainCursor { get; internal set; }
        /// <summary>
        /// Gets or Sets the <see cref="IFindNearestQuantisedDoubleValueProvider"/> for the gain feature of this instance, used in discretising the underlying gain
        /// value, based on the current device the client has selected.
        /// </summary>
        public IFindNearestQuantisedDoubleValueProvider GainFilter { get; internal set; }
        /// <summary>
        /// Gets or Sets an indicator of whether the client wishes to see the all-pass filter rendering of this instance.
        /// </summary>
        /// <remarks>
        /// When set in the True state, the underlying gain remains constant and the eq filter response is computed
        /// from the all-pass filter coefficients.
        /// </remarks>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="value"/> is <see langword="true"/>, while <see cref="IsFlat"/> is <see langword="true"/>.
        /// </exception>
        public bool IsAllPassFilterMode
        {
            get => _isAllPassFilterMode;
            set
            {
                // The check happens up front so that setting the same mode again fires no event.
                // Otherwise a redundant set could resend parameters while the handle sits
                // elsewhere.
                if (_isAllPassFilterMode != value)  //Anyway, need to *not* fire event if equal, since handle position may differ.
                {
                    if (value)
                    {
                        // Only entering all-pass is guarded against flatten. Leaving all-pass is
                        // always allowed.
                        if (_isFlat)
                        {
                            throw new InvalidOperationException("All Pass filter and Flatten are mutually exclusive operations");
                        }
                    }
                    // _curveLabel must already be attached before this mode is changed, or the
                    // handle-shape update throws.
                    if (SetProperty(ref _isAllPassFilterMode, value))
                    {
                        // The square handle marks all-pass mode and the circle marks a normal
                        // bell.
                        _curveLabel.HandleShape = _isAllPassFilterMode ? DragHandleShape.Square : DragHandleShape.Circle;
                        ComputeResponse();
                        // Every Altered flag is set, because switching the response family changes
                        // the meaning of all three parameters at once.
                        EqPointAltered?.Invoke(this, new BellCurveEqPointAlteredEventArgs
                        {
                            IsAllPassFilterMode = value,
                            IsGainAltered = true,
                            IsFrequencyAltered = true,
                            IsWidthAltered = true,
                            Gain = _gain.Value,
                            Frequency = _frequency.Value,
                            Width = _width.Value
                        });
                    }
                }
            }

        }
        /// <summary>
        /// Gets or Sets an indicator of whether the client wishes to 'flatten' (<see cref="Gain"/> set to 0.0 (db)) the current eq
        /// point represented by this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="value"/> is <see langword="true"/>, while <see cref="IsAllPassFilterMode"/> is <see langword="true"/>.
        /// </exception>
        public bool IsFlat
        {
            get => _isFlat;
            set
            {
                if (value != _isFlat)
                {
                    // Non-short-circuit &. Both operands are plain bools, so the result is the
                    // same as &&.
                    if (_isAllPassFilterMode & value)
                    {
                        throw new InvalidOperationException("All Pass filter and Flatten are mutually exclusive operations");
                    }
                    // Flatten snaps the stored gain to the 0 dB step and updates the cursor; when
                    // the step changes, the curve is recomputed and the gain change is announced.
                    if (value)  //DON't disable allpass gain; must remain at '0db' position, otherwise application experiences a loop.
                    {
                        // The pre-flatten gain is saved so that clearing IsFlat can restore it.
                        // Setting IsFlat true twice cannot overwrite it, because the outer value
                        // check stops the second set.
                        PreviousGain = Gain;
                        var gain = GainFilter.Parse(AllPassFilterGainPosition);
                        if (_gain.Index != gain.Index)
                        {
                            GainCursor.Index = gain.Index;  //Value is always set first.
                            _gain = gain;
                            OnFlatGainChanged();
                        }
                    }
                    else
                    {
                        // Restore is re-snapped through GainFilter, so if the filter's steps
                        // changed while flat, the gain lands on the nearest current step.
                        var gain = GainFilter.Parse(PreviousGain);
                        if (_gain.Index != gain.Index)
                        {
                            GainCursor.Index = gain.Index;  //Value is always set first.
                            _gain = gain;
                            OnFlatGainChanged();
                        }
                    }
                    // The flag is stored last, so the gain snap happens while _isFlat still holds
                    // the old state.
                    SetProperty(ref _isFlat, value);
                }
            }
        }
        /// <summary>
        /// Gets or Sets an indicator of whether this instance is drawn on the chart or not.
        /// </summary>
        public override bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Label visibility must change on the UI thread. Hidden is used instead of
                // Collapsed, so the label keeps its layout slot.
                Application.Current.Dispatcher.Invoke(() => _curveLabel.Visibility = value ? Visibility.Visible : Visibility.Hidden);
                // SetProperty comes before ComputeResponse, because ComputeResponse branches on
                // _isVisible. A hidden curve is flattened, not just undrawn.
                SetProperty(ref _isVisible, value);
                ComputeResponse();
            }
        }
        /// <summary>
        /// Gets or Sets the 'Gain' (db), that will be restored to <see cref="IsAllPassFilterMode"/> when it is
        /// set to 'False' from 'True'; a place holder for this in current implementation of Software.
        /// </summary>
        public double PreviousAllPassGain
        {
            get => _previousAllPassGain;
            set => SetProperty(ref _previousAllPassGain, value);
        }
        /// <summary>
        /// Gets or Sets the gain (Db), that will be restored to <see cref="IsFlat"/> when it is
        /// restored to 'False', from 'True' state.
        /// </summary>
        public double PreviousGain
        {
            get => _previousGain;
            set => SetProperty(ref _previousGain, value);
        }
        /// <summary>
        /// Gets or sets The <see cref="TwoPoleBiquadItem"/> that represents the response curve.
        /// </summary>
        public TwoPoleBiquadItem RangePoint { get; internal set; }
        /// <summary>
        /// Gets or Sets the 'Quality' or Bandwidth of this instance,
        /// and updates the associated <see cref="WidthCursor"/>.
        /// </summary>
        public double Width
        {
            get { return _width.Value; }
            set
            {
                var width = WidthFilter.Parse(value);
                if (_width.Index != width.Index)
                {
                    _width = width;
                    WidthCursor.Index = width.Index;  //Value is always set first.
                    ComputeResponse();
                    EqPointAltered?.Invoke(this, new BellCurveEqPointAlteredEventArgs
                    {
                        IsAllPassFilterMode = IsAllPassFilterMode,
                        IsWidthAltered = true,
                        Width = _width.Value,
                        Frequency = _frequency.Value,
                        Gain = _gain.Value
                    });
                    RaisePropertyChanged();
                    // DisplayWidth depends on _width, so it is notified explicitly next to Width.
                    RaisePropertyChanged("DisplayWidth");
                }
            }
        }
        /// <summary>
        /// Gets a string representation of the current property 
        /// <see cref="Width"/>(cf User-Specified-Devices).
        /// </summary>
        public string DisplayWidth => _bandwidthDisplayConverter.ConvertToUserSpecifiedUnits(_width.Value, CurrentSessionConfiguration.BandwidthDisplayUnits.ToString() );
        /// <summary>
        /// Gets or Sets the dial-behavior cursor for the bandwidth feature of this instance.
        /// </summary>
        public IDialBehaviourCursorProvider WidthCursor { get; internal set; }
        /// <summary>
        /// Gets or Sets the <see cref="IFindNearestQuantisedDoubleValueProvider"/> for the width feature of this instance, used in discretising the underlying bandwidth 
        /// value, based on the current device the client has selected.
        /// </summary>
        public IFindNearestQuantisedDoubleValueProvider WidthFilter { get; internal set; }
        /// <summary>
        /// These are assigned from outside after construction. Calculator, RangePoint and
        /// ResponseRange must be set before a value change or a visible compute, or those calls
        /// throw.
        /// </summary>
        internal BellFilterCofficientsCalculator Calculator { get; set; }
        internal FrequencyResponseItem FirstResponse { get; set; }
        internal FrequencyResponseItem LastResponse { get; set; }
        internal ResponseFreqRangeCollection ResponseRange { get; set; }

        /// <summary>
        /// Normalizes the points of this instance to the specified chart dimensions.
        /// </summary>
        public override void Normalize() => Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints() );
        /// <summary>
        /// Registers the specified parameters for this instance.
        /// </summary>
        /// <param name="normalizer"></param>
        /// <param name="inversePointCalculator"></param>
        public override void Register(Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator)
        {
            // PointsNormalizer must be set before Normalize below, because BuildPoints calls it
            // for every point.
            InversePointCalculator = inversePointCalculator;
            PointsNormalizer = normalizer;
            // Each Register call adds another Altered subscription, while Dispose removes only
            // one.
            FrequencyResponse.Altered += FrequencyResponse_Altered;
            Normalize();
        }
        /// <summary>
        /// Updates the current instance with the supplied point.
        /// </summary>
        /// <param name="point">The point to update the X-Y axis with.</param>
        public override void Update(Point point) => Update(point.X, point.Y);
        /// <summary>
        /// Updates the current instance with the supplied coordinates.
        /// </summary>
        /// <param name="frequency">The frequency value.</param>
        /// <param name="gain">The gain value.</param>
        public override void Update(double frequency, double gain)
        {
            // Exact double comparison against raw input. Any pointer move counts as altered, even
            // when it snaps to the same step; the event then fires with unchanged values.
            var gainAltered = _gain.Value != gain;
            var frequencyAltered = _frequency.Value != frequency;
            // In all-pass mode gain is held constant, so a drag that moves only gain does nothing
            // and falls through both branches.
            if ((gainAltered || frequencyAltered) && _isAllPassFilterMode == false)
            {
                _magnitudeObserver.Update(gain);
                var frequencyValue = frequencyAltered ? FrequencyFilter.Parse(frequency) : _frequency;
                var gainValue = gainAltered ? GainFilter.Parse(gain) : _gain;
                if (frequencyAltered) { RangePoint = ResponseRange.FindAfterOrDefault(frequencyValue.Value); }
                // Coefficients come from the candidate values before the fields are committed. The
                // curve is evaluated first, then state, cursors and events follow.
                var coeffs = Calculator.Calc(RangePoint.Frequency, gainValue.Value, _width.Value);
                Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Evaluate(coeffs) );
                if (frequencyAltered)
                {
                    _frequency = frequencyValue;
                    FrequencyCursor.Index = frequencyValue.Index;
                }
                if (gainAltered)
                {
                    _gain = gainValue;
                    GainCursor.Index = gainValue.Index;
                }
                EqPointAltered?.Invoke(this, new BellCurveEqPointAlteredEventArgs
                {
                    IsAllPassFilterMode = false,
                    IsGainAltered = gainAltered,
                    IsFrequencyAltered = frequencyAltered,
                    Gain = _gain.Value,
                    Frequency = _frequency.Value,
                    Width = _width.Value
                });
                if (frequencyAltered) { RaisePropertyChanged(nameof(Frequency)); }
                if (gainAltered) { RaisePropertyChanged(nameof(Gain)); }
                return;
            }
            // frequencyAltered is already true here, so the inner ternary and ifs always take
            // their altered branch.
            if (frequencyAltered && _isAllPassFilterMode)
            {
                var frequencyValue = frequencyAltered ? FrequencyFilter.Parse(frequency) : _frequency;
                if (frequencyAltered) { RangePoint = ResponseRange.FindAfterOrDefault(frequencyValue.Value); }
                // All-pass coefficients ignore gain entirely and use only frequency and width.
                var coeffs = _afpCoeffsCalc.Calc(RangePoint.Frequency, _width.Value);
                Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Evaluate(coeffs) );
                if (frequencyAltered)
                {
                    _frequency = frequencyValue;
                    FrequencyCursor.Index = frequencyValue.Index;
                }
                EqPointAltered?.Invoke(this, new BellCurveEqPointAlteredEventArgs
                {
                    IsAllPassFilterMode = true,
                    IsGainAltered = gainAltered,
                    IsFrequencyAltered = frequencyAltered,
                    Gain = _gain.Value,
                    Frequency = _frequency.Value,
                    Width = _width.Value
                });
                if (frequencyAltered) { RaisePropertyChanged(nameof(Frequency)); }
            }
        }

        private PointCollection BuildPoints()
        {
            var collection = new PointCollection(FrequencyResponse.Select(p => PointsNormalizer(p.LogFrequency, p.Response) ) );
            // Anchor points at 0 response on both ends close the polyline back to the zero line,
            // so the fill runs between the curve and 0 dB. FirstResponse and LastResponse must be
            // set first.
            collection.Insert(0, PointsNormalizer(FirstResponse.LogFrequency, 0) );
            collection.Add(PointsNormalizer(LastResponse.LogFrequency, 0) );
            return collection;
        }
        private void ComputeResponse()
        {
            // A hidden curve is reset with Flatten rather than evaluated, so it contributes a flat
            // response.
            if (_isVisible)
            {
                // The magnitude observer follows gain even in all-pass mode, where gain does not
                // affect the curve.
                _magnitudeObserver.Update(_gain.Value);
                if (_isAllPassFilterMode == false)
                {
                    var coeffs = Calculator.Calc(RangePoint.Frequency, _gain.Value, _width.Value);
                    Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Evaluate(coeffs) );
                    return;
                }
                var apcoeffs = _afpCoeffsCalc.Calc(RangePoint.Frequency, _width.Value);
                Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Evaluate(apcoeffs) );
                return;
            }
            Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Flatten() );
        }
        private void OnFlatGainChanged()
        {
            ComputeResponse();
            EqPointAltered?.Invoke(this, new BellCurveEqPointAlteredEventArgs
            {
                IsAllPassFilterMode = _isAllPassFilterMode,
                IsGainAltered = true,
                Gain = _gain.Value,
                Frequency = _frequency.Value,
                Width = _width.Value
            });
            RaisePropertyChanged(nameof(Gain));
        }
        private void CurveLabel_MouseEnter(object sender, MouseEventArgs e) => ShowGrabHandle?.Invoke(this, e);
        /// <summary>
        /// Altered can fire from the Evaluate calls that ComputeResponse already runs on the
        /// dispatcher. Invoke from the UI thread runs inline, so this does not deadlock.
        /// </summary>
        private void FrequencyResponse_Altered(object sender, EventArgs e) => Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints() );
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Detaches everything subscribed elsewhere. Unsubscribing BrushChanged is
                    // harmless if highlight was never shown. Assumes a handle was attached.
                    FrequencyResponse.Altered -= FrequencyResponse_Altered;
                    _curveLabel.MouseEnter -= CurveLabel_MouseEnter;
                    _magnitudeObserver.BrushChanged -= MagnitudeObserver_Changed;
                    CurrentSessionConfiguration.StaticPropertyChanged -= CurrentSessionConfiguration_StaticPropertyChanged;
                }
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }

        void ICurveVisualState.ShowHightlight()
        {
            // The observer is initialized with the current gain before subscribing, so the first
            // BrushChanged already reflects this curve.
            _magnitudeObserver.Initialize(_gain.Value);
            // Calling ShowHightlight twice without RemoveHightlight subscribes twice, while
            // RemoveHightlight removes only one.
            _magnitudeObserver.BrushChanged += MagnitudeObserver_Changed;
            Application.Current.Dispatcher.Invoke(() =>
            {
                _actualCurve.Fill = _magnitudeObserver.InputFocusFill;
                _actualCurve.Stroke = _focusedStrokeColor;
            });
        }

        void ICurveVisualState.RemoveHightlight()
        {
            _magnitudeObserver.BrushChanged -= MagnitudeObserver_Changed;
            Application.Current.Dispatcher.Invoke(() =>
            {
                _actualCurve.Fill = _magnitudeObserver.RestingFill;
                _actualCurve.Stroke = _restingStrokeColor;
            });
        }

        /// <summary>
        /// Only the focus brush is applied. While not highlighted there is no subscription, so the
        /// resting fill stays put.
        /// </summary>
        private void MagnitudeObserver_Changed(object sender, CurveFillChangedEventArg e) => Application.Current.Dispatcher.Invoke(() => _actualCurve.Fill = e.InputFocusBrush);

        private void CurrentSessionConfiguration_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case nameof(CurrentSessionConfiguration.BandwidthDisplayUnits):
                    RaisePropertyChanged(nameof(DisplayWidth) );
                    break;
            }
        }
    }

    /// <summary>
    /// Represents the base of all response curve View-Models.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Response Curve {Id}")]
    public abstract class ThumbnailResponseCurveBase : BindableBase
    {
        #region Private Fields
        /// <summary>
        /// Static counter shared by all curve types. It is not thread-safe, so ids may repeat if
        /// curves are built concurrently.
        /// </summary>
        private static int _nextId; //Ensure uniqueness of the 'this.Id'
        private readonly int _id;
        private Brush _selectedOutlineBrush;
        private int _zIndex;
        #endregion
        /// <summary>
        /// Gets the Z-Index of the curve.
        /// </summary>
        public int ZIndex { get => _zIndex; set => SetProperty(ref _zIndex, value); }
        /// <summary>
        /// Gets all the points associated with this instance, ready to be rendered by a <see cref="Polyline"/>
        /// object.
        /// </summary>
        public abstract Shape Curve { get; }
        /// <summary>
        /// Gets or Sets the minimum response this instance is to adhere to.
        /// </summary>
        public double MinResponse { get; set; }
        /// <summary>
        /// Gets or Sets the maximum response this instance is to adhere to.
        /// </summary>
        public double MaxResponse { get; set; }
        /// <summary>
        /// Registers the supplied <paramref name="normalizer"/>, which will ensure 
        /// every point in the curve will normalize naturally to the frequency response graph.
        /// </summary>
        /// <param name="normalizer">The callback which will convert to <see cref="System.Windows.Point"/>(s) the current 
        /// frequency and response.
        /// </param>
        /// <param name="inversePointCalculator">Calculation of EQ response-point from point on chart.</param>
        public abstract void Register(Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator);
        /// <summary>
        /// Normalizes the points of this instance to the specified chart dimensions.
        /// </summary>
        public abstract void Normalize();
        /// <summary>
        /// Updates the current instance with the supplied point.
        /// </summary>
        /// <param name="point"></param>
        /// <remarks>
        /// Occurs naturally in response to client pointer-device movement
        /// </remarks>
        public abstract void Update(Point point);
        /// <summary>
        /// Updates the current instance with the supplied coordinates.
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="gain"></param>
        /// <remarks>
        /// Occurs naturally in response to client pointer-device movement
        /// </remarks>
        public abstract void Update(double frequency, double gain);
        /// <summary>
        /// Gets the Id of this instance.
        /// </summary>
        public string Id => $"thumb.curve#{_id}";
        /// <summary>
        /// Initializes a new instance of the <see cref="ThumbnailResponseCurveBase"/> class.
        /// </summary>
        protected ThumbnailResponseCurveBase()
        {
            // Ids start at 0 and follow construction order across every subclass.
            _id = _nextId++;
        }
        /// <summary>
        /// Gets or Sets the FriendlyName associated with the current instance.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or Sets the unique-brush used in creating the underlying outline of this instance, when it is in focus.
        /// </summary>
        public Brush SelectedOutlineBrush { get => _selectedOutlineBrush; set => SetProperty(ref _selectedOutlineBrush, value); }
    }
}
