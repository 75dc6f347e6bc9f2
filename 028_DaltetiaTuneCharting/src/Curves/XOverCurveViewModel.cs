/*
 * Draws the summed response of a crossover built from a low-pass and a high-pass view model, and
 * keeps both halves in step for visibility and dragging. Register stores the normalizer,
 * subscribes to the summed collection's Altered event and builds the first points; later changes
 * rebuild them. Points below -40 dB, or above the low-pass's last response frequency, are dropped.
 * The remaining run is closed down to -40 dB at both ends. Direct updates are refused, and
 * removing the highlight clears the fill and restores the resting stroke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Providers;
using Res = Daltetia.Tune.Charting.Properties.Resources;

namespace Daltetia.Tune.Charting.Curves
{
    [DebuggerDisplay("XOver {Id,nq}")]
    public sealed class XOverCurveViewModel : ResponseCurveBase, ICurveVisualState
    {
        // xover curve to be hidden below -40dB

        private const double threshold = -40;

        private bool _isDisposed;
        private bool _isVisible;

        private readonly Polyline _actualCurve;

        private SolidColorBrush _focusedStrokeColor;
        private SolidColorBrush _restingStrokeColor;

        public XOverCurveViewModel( XOverHighPassFilterCurveViewModel highPassVm
                                  , XOverLowPassFilterCurveViewModel lowPassVm
                                  , SummedFrequencyResponseCollection xoverSummedSvc
                                  , SolidColorBrush restingStrokeColor
                                  , SolidColorBrush focusedStrokeColor
                                  , Polyline actualCurve )
        {
            HighPass                      = highPassVm;
            LowPass                       = lowPassVm;
            FrequencyResponse             = xoverSummedSvc;
            _actualCurve                  = actualCurve;
            // This line must come after LowPass and HighPass are assigned, because the setter uses
            // both. The field starts false, so setting it true passes the change check and runs
            // ComputeResponse on each half. Each half must therefore be ready to compute its
            // response at this point.
            IsVisible                     = true;

            _focusedStrokeColor           = focusedStrokeColor;
            _restingStrokeColor           = restingStrokeColor;
        }


        public XOverLowPassFilterCurveViewModel LowPass { get; internal set; }

        public XOverHighPassFilterCurveViewModel HighPass { get; internal set; }

        public override Shape Curve => _actualCurve;

        public SummedFrequencyResponseCollection FrequencyResponse { get; internal set; }

        private void AlteredEvent( object sender, EventArgs e )
        {
            _actualCurve.Points = BuildPoints();
        }

        protected override void Dispose( bool disposing )
        {
            if( !_isDisposed )
            {
                if( disposing )
                {
                    FrequencyResponse.Altered -= AlteredEvent;
                    FrequencyResponse.Dispose();
                }

                _isDisposed = true;
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Filters the summed list to the visible range and frames it with two baseline points, so
        /// the polyline forms a closed hump. Example: sums above -40 dB span 100 Hz to 2 kHz and
        /// the low-pass ends at 20 kHz. The result starts at (100 Hz, -40), follows the sums, and
        /// ends at (2 kHz, -40).
        /// </summary>
        private PointCollection BuildPoints()
        {
            try
            {
                // The frequency of the low-pass response's final item; summed points above it are
                // dropped.
                var maxThreadhold = LowPass.FrequencyResponse.Last().Frequency;

                var excluded = FrequencyResponse.GetList()
                                                .Where( i => i.ResponseSum >= threshold && i.Frequency <= maxThreadhold )
                                                .ToList();

                if( excluded.Any())
                {
                    var major = new PointCollection( excluded.Select( p => PointsNormalizer( p.LogFrequency, p.ResponseSum ) ) );
                    major.Insert( 0, PointsNormalizer( excluded.First().LogFrequency, threshold ) );
                    major.Add( PointsNormalizer( excluded.Last().LogFrequency, threshold ) );

                    return major;
                }
                else
                {
                    return new PointCollection();
                }
            }
            catch( NullReferenceException e )
            {
                var missingFromMetaList = new List<string>();

                if( _isDisposed )
                {
                    throw new ObjectDisposedException( nameof( XOverCurveViewModel ), e );
                }

                if( LowPass == null )
                {
                    missingFromMetaList.Add( "LowPass missing" );
                }

                if( PointsNormalizer == null )
                {
                    missingFromMetaList.Add( "PointsNormalizer missing" );
                }

                if( LowPass?.FrequencyResponse == null )
                {
                    missingFromMetaList.Add( "LowPass.FrequencyResponse missing" );
                }

                if( LowPass?.FrequencyResponse != null && !LowPass.FrequencyResponse.Any() )
                {
                    missingFromMetaList.Add( "LowPass.FrequencyResponse is empty" );
                }

                throw new NullReferenceException( $"See https://tracker.example/workitems/3642/, [{string.Join( ",", missingFromMetaList )}]", e );
            }
        }

        /// <summary>
        /// Marshals to the UI dispatcher, because the Polyline's points belong to the UI thread.
        /// </summary>
        public override void Normalize() => Application.Current.Dispatcher.Invoke( () => _actualCurve.Points = BuildPoints() );

        /// <summary>
        /// Unlike SumEqCurve and the low-pass curve, both functions are required here. A null
        /// argument throws ArgumentException before any subscription, so a failed call leaves no
        /// handler attached.
        /// </summary>
        public override void Register( Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator )
        {
            InversePointCalculator = inversePointCalculator ?? throw new ArgumentException( "Inverse Point Calculator expected", nameof( inversePointCalculator ) );
            PointsNormalizer       = normalizer ?? throw new ArgumentException( "Normalizer expected", nameof( normalizer ) );

            // The subscription is made before the first Normalize, so no change is missed between
            // building the points and listening for changes.
            FrequencyResponse.Altered += AlteredEvent;

            Normalize();
        }

        public override bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Both halves receive the value on every set, even when it is unchanged. Only a
                // real change recomputes their responses when shown, or flattens them when hidden.
                LowPass.IsVisible  = value;
                HighPass.IsVisible = value;

                if( SetProperty( ref _isVisible, value ))
                {
                    if( value )
                    {
                        LowPass.ComputeResponse();
                        HighPass.ComputeResponse();
                    }
                    else
                    {
                        LowPass.FrequencyResponse.Flatten();
                        HighPass.FrequencyResponse.Flatten();
                    }
                }
            }
        }

        public bool IsDraggable
        {
            // Reads only the low-pass label; the setter keeps both labels in step. The label comes
            // from the low-pass's Attach, so reading this before Attach throws
            // NullReferenceException.
            get => LowPass.CurveLabel.IsDragable;
            set
            {
                LowPass.CurveLabel.IsDragable  = value;
                HighPass.CurveLabel.IsDragable = value;
            }
        }

        /// <summary>
        /// Routes to the numeric overload, which always throws NotSupportedException. Frequency
        /// changes go through the halves' own Update.
        /// </summary>
        public override void Update( Point point )
        {
            Update( 0, 0 );
        }

        public override void Update( double frequency, double gain )
        {
            throw new NotSupportedException( Res.LowHighShelfsManagedSeparatelyExMgs );
        }

        void ICurveVisualState.ShowHightlight()
        {
        }

        /// <summary>
        /// Clears any fill and restores the resting stroke on the dispatcher, so it can be called
        /// from any thread.
        /// </summary>
        void ICurveVisualState.RemoveHightlight()
        {
            Application.Current.Dispatcher.Invoke( () =>
            {
                _actualCurve.Fill   = null;
                _actualCurve.Stroke = _restingStrokeColor;
            } );
        }
    }
}
