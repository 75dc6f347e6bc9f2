/*
 * Models the low-pass half of a crossover. It holds a quantised cutoff frequency and a chosen
 * filter shape, computes the response from biquad coefficients, and draws the part at or above
 * MinResponse as a closed polyline. Setting Frequency snaps the value to a quantised step, looks
 * up the matching range point and decides whether the filter is out; when it is out, the response
 * is flattened instead of computed. Many members are internal, so only this assembly can set them.
 * Attach links a drag label whose mouse-enter raises ShowGrabHandle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Providers;
using Daltetia.Tune.Charting.Properties;

namespace Daltetia.Tune.Charting.Curves
{
    [DebuggerDisplay("Low Pass XOver {Id,nq} Out: {IsOut,nq} {Frequency,nq}Hz Out Freq:{_outFrequency,nq} {Filter.Group,nq}/{Filter.Name,nq}")]
    public sealed class XOverLowPassFilterCurveViewModel : ResponseCurveBase, IChartUpdatable, IDragableCurveHandle, ICurveVisualState
    {
        /// <summary>
        /// One shared empty collection, returned whenever no response reaches MinResponse, so the
        /// curve then draws nothing.
        /// </summary>
        private readonly PointCollection   _emptyPoints;
        private readonly Polyline          _actualCurve;

        private readonly SharedXoverCurveColors _curveColors;
        private readonly LinearGradientBrush    _focusedFill;

        private CurveDragHandleLabel _curveLabel;

        private bool _isDisposed;

        internal ISupportedFilter    _filter;
        internal IQuantisedDoubleValue _frequency;
        internal bool                _isOut;
        /// <summary>
        /// The range-point frequency at or above which the filter counts as out.
        /// </summary>
        internal double              _outFrequency;
        /// <summary>
        /// The ResponseRange entry found for the current frequency. Its frequency, not the
        /// quantised value, feeds both the calculator and the out test.
        /// </summary>
        internal TwoPoleBiquadItem    _rangePoint;

        internal XOverLowPassFilterCurveViewModel( Polyline actualCurve
                                                 , LinearGradientBrush focusedFill
                                                 , SharedXoverCurveColors colors )
        {
            _emptyPoints       = new PointCollection();
            _actualCurve       = actualCurve;
            _curveColors       = colors;
            _focusedFill       = focusedFill;
        }

        public event EventHandler<MouseEventArgs> ShowGrabHandle;

        public XoverCoefficientsCalculator Calculator { get; internal set; }

        public override Shape Curve => _actualCurve;

        public SolidColorBrush CurveColor { get; internal set; }

        public SolidColorBrush CurveColorHighOpacity { get; internal set; }

        public CurveDragHandleLabel CurveLabel => _curveLabel;

        public ISupportedFilter Filter
        {
            get => _filter;
            set
            {
                if( SetProperty( ref _filter, value ))
                {
                    ComputeResponse();
                }
            }
        }

        public FrequencyResponseItem FirstResponse { get; internal set; }

        public double Frequency
        {
            // _frequency must be set before first use, because both the getter and the setter read
            // it. Example: if a new value quantises to the current index, the setter returns early
            // with no recompute and no notification.
            get => _frequency.Value;
            set
            {
                var quantised = FrequencyFilter.Parse( value );

                if( _frequency.Index == quantised.Index )
                {
                    return;
                }

                _frequency     = quantised;
                _rangePoint    = ResponseRange.FindAfterOrDefault( _frequency.Value );

                // Example: with _outFrequency at 20000, a range point at 20000 Hz makes the filter
                // out, while one at 19000 Hz does not.
                var isOut      = _rangePoint.Frequency >= _outFrequency;

                var isOutChanged = ( _isOut != isOut );

                // _isOut is updated before ComputeResponse, because that method reads it to choose
                // between flattening and evaluating. IsOut is raised only when the value actually
                // flips.
                _isOut                      = isOut;
                FrequencyDialCursor.Index   = quantised.Index;

                ComputeResponse();

                RaisePropertyChanged();

                if( isOutChanged )
                {
                    RaisePropertyChanged( nameof( IsOut ) );
                }
            }
        }

        public IDialBehaviourCursorProvider FrequencyDialCursor { get; internal set; }

        public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; internal set; }

        public FrequencyResponseCollection FrequencyResponse { get; internal set; }

        public bool IsOut => _isOut;

        public override bool IsVisible { get; set; }

        public FrequencyResponseItem LastResponse { get; internal set; }

        public IReadOnlyList<ISupportedFilter> SupportedFilters { get; internal set; }

        public IndexedDialCursorProvider<ISupportedFilter> SupportedFiltersCursor { get; internal set; }

        internal ResponseFreqRangeCollection ResponseRange { get; set; }

        /// <summary>
        /// Keeps the responses at or above MinResponse, closes them down to MinResponse at both
        /// ends, and records the first and last kept items. Example: with MinResponse -40 and kept
        /// items from 50 Hz to 3 kHz, the points run (50 Hz, -40), then the responses, then (3 kHz,
        /// -40). When nothing is kept, FirstResponse and LastResponse keep their earlier values.
        /// </summary>
        public PointCollection BuildPoints()
        {
            var excluded = FrequencyResponse.Where( i => i.Response >= MinResponse ).ToList();

            if( !excluded.Any())
            {
                return _emptyPoints;
            }

            var major = new PointCollection( excluded.Select( p => PointsNormalizer( p.LogFrequency, p.Response ) ));

            FirstResponse = excluded.First();
            LastResponse  = excluded.Last();

            major.Insert( 0, PointsNormalizer( FirstResponse.LogFrequency, MinResponse ) );
            major.Add      ( PointsNormalizer( LastResponse.LogFrequency,  MinResponse ) );

            return major;
        }

        /// <summary>
        /// Must be called before Dispose or the crossover's IsDraggable, since both use the label
        /// without a null check.
        /// </summary>
        public void Attach( CurveDragHandleLabel handle )
        {
            _curveLabel           = handle;
            handle.MouseEnter    += CurveLabel_MouseEnter;
        }

        public override void Normalize() => Application.Current.Dispatcher.Invoke( () => _actualCurve.Points = BuildPoints() );

        /// <summary>
        /// Stores the functions and draws once. It adds no Altered subscription, so later redraws
        /// happen only when Normalize is called again.
        /// </summary>
        public override void Register( Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator )
        {
            PointsNormalizer       = normalizer;
            InversePointCalculator = inversePointCalculator;

            Normalize();
        }

        /// <summary>
        /// Matches a filter by DeviceValue, and the first match wins if several share it. No match
        /// throws InvalidOperationException and leaves Filter unchanged. Assigning Filter
        /// recomputes the response only when the filter actually changes.
        /// </summary>
        public void SetFilterById( int filterId )
        {
            var filter = SupportedFilters.FirstOrDefault( i => i.DeviceValue == filterId );

            Filter = filter ?? throw new InvalidOperationException( Resources.XOverFilterMissingExMsg );
        }

        public override void Update( Point point )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gain is ignored. Only a frequency that differs exactly is forwarded, and the setter then
        /// quantises it, so a value that rounds to the current step still does nothing.
        /// </summary>
        public override void Update( double frequency, double gain )
        {
            var frequencyAltered = ( _frequency.Value != frequency );

            if( frequencyAltered )
            {
                Frequency = frequency;
            }
        }

        /// <summary>
        /// Runs on the dispatcher, so it may be called from any thread and blocks until it
        /// finishes. When the filter is out, the response is flattened. Otherwise the filter's
        /// DeviceValue is cast to XoverShape and the calculated biquads are evaluated into
        /// FrequencyResponse. In that branch IsOut is always false, so the third argument is false
        /// as well.
        /// </summary>
        internal void ComputeResponse()
        {
            Application.Current.Dispatcher.Invoke( () =>
            {
                if( _isOut )
                {
                    FrequencyResponse.Flatten();
                }
                else
                {
                    // The second argument is passed as false; the fourth argument is the range point
                    // frequency, not the raw frequency.
                    var biquads   = Calculator.Calc( ( XoverShape ) _filter.DeviceValue, false, IsOut, _rangePoint.Frequency, 0 );
                    FrequencyResponse.Evaluate( biquads );
                }
            } );
        }

        /// <summary>
        /// Only detaches the label handler and drops the reference to FrequencyResponse; the
        /// collection itself is not disposed.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( !_isDisposed )
            {
                if( disposing )
                {
                    _curveLabel.MouseEnter -= CurveLabel_MouseEnter;
                    FrequencyResponse      = null;
                }

                _isDisposed = true;
            }

            base.Dispose( disposing );
        }

        private void CurveLabel_MouseEnter( object sender, MouseEventArgs e )
        {
            ShowGrabHandle?.Invoke( this, e );
        }

        /// <summary>
        /// Uses the focused gradient for the fill and the shared focused colour for the stroke;
        /// RemoveHightlight reverts to the shared resting pair.
        /// </summary>
        void ICurveVisualState.ShowHightlight()
        {
            Application.Current.Dispatcher.Invoke( () =>
            {
                _actualCurve.Fill   = _focusedFill;
                _actualCurve.Stroke = _curveColors.FocusedStrokeColor;
            } );
        }

        void ICurveVisualState.RemoveHightlight()
        {
            Application.Current.Dispatcher.Invoke( () => 
            {
                _actualCurve.Fill   = _curveColors.RestingFill;
                _actualCurve.Stroke = _curveColors.RestingStrokeColor;
            } );
        }

        public Brush FocusedStrokeColor => _curveColors.FocusedStrokeColor;
    }
}
