/*
 * Draws a polyline for a summed frequency response. Register stores the coordinate normalizer,
 * subscribes to the collection's Altered event and draws once. After that, each Altered event
 * rebuilds the points on the UI dispatcher. Every sum is clamped up to the magnitude axis minimum,
 * so the line never drops below the chart. Direct updates always throw, and disposal unsubscribes
 * from the response collection and disposes it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Daltetia.Tune.Charting.Providers;
using Res = Daltetia.Tune.Charting.Properties.Resources;

namespace Daltetia.Tune.Charting.Curves
{
    [DebuggerDisplay("[Summed Curve] {Name,nq} {Id,nq}")]
    public sealed class SumEqCurve : ResponseCurveBase
    {
        private readonly SummedFrequencyResponseCollection _frequencyResponse;

        private bool _isDisposed;

        private readonly Polyline _actualCurve;

        public SumEqCurve(Polyline actualCurve, SummedFrequencyResponseCollection responses)
        {
            IsVisible          = true;
            _actualCurve       = actualCurve;
            _frequencyResponse = responses;
        }

        /// <summary>
        /// Altered may be raised off the UI thread, so Normalize is marshalled to the dispatcher.
        /// Normalize invokes it again, and that second call runs inline because it is already on
        /// the UI thread.
        /// </summary>
        private void Responses_Altered(object sender, EventArgs e) => Application.Current.Dispatcher.Invoke(() => Normalize());

        public override Shape Curve => _actualCurve;

        public override void Register( Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator )
        {
            InversePointCalculator          = inversePointCalculator;
            PointsNormalizer                = normalizer;
            _frequencyResponse.Altered      += Responses_Altered;

            Normalize();
        }

        public override void Normalize()
        {
            if( _isDisposed ) return;

            // The null-conditional access makes this do nothing when no Application object exists.
            Application.Current?.Dispatcher?.Invoke( () => _actualCurve.Points = BuildPoints() );
        }

        public PointCollection BuildPoints()
        {
            if( _isDisposed ) return null;

            var points = _frequencyResponse.GetList();

            var yMinCrossingPoint = ChartStyle.MagnitudeAxis.Min;

            var pts = new PointCollection( points.Select( p =>
            {
                // Example: with an axis minimum of -30 dB, a sum of -45 is drawn at -30, while a
                // sum of -12 is drawn unchanged.
                return PointsNormalizer( p.LogFrequency, p.ResponseSum < yMinCrossingPoint ? yMinCrossingPoint : p.ResponseSum );
            } ) );

            return pts;
        }

        /// <summary>
        /// Routes to the numeric overload, which always throws NotSupportedException.
        /// </summary>
        public override void Update(Point point) => Update(0, 0);

        public override void Update(double frequency, double gain) => throw new NotSupportedException(Res.NotApplicableForSumCurveExMsg);

        public override bool IsVisible { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Unsubscribing before disposing the collection stops a late Altered event
                    // from rebuilding points from a disposed source.
                    _frequencyResponse.Altered -= Responses_Altered;
                    _frequencyResponse.Dispose();
                }

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
