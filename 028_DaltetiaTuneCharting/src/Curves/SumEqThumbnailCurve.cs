/*
 * Draws a thumbnail polyline for a summed frequency response by passing each entry's log frequency
 * and response sum through a normalizer supplied at registration. Register stores the normalizer,
 * subscribes to the collection's Altered event and builds the points; each later alteration
 * rebuilds them on the polyline's dispatcher. Point edits are rejected, and disposal unsubscribes
 * and disposes the collection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;

using Daltetia.Tune.Charting.Properties;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Tune.Charting.Curves
{
	[DebuggerDisplay("Summed Curve {Id}")]
	public sealed class SumEqThumbnailCurve
		: ThumbnailResponseCurveBase, IDisposable
	{
		Func<double, double, Point>
			_pointsNormalizer;

		bool _isDisposed;

		readonly Polyline
			_actualCurve;

		public SumEqThumbnailCurve(Polyline actualCurve, SummedFrequencyResponseCollection responses)
		{
			_actualCurve = actualCurve;

			FrequencyResponse = responses;
		}

		void FrequencyResponse_Altered(object sender, EventArgs e)
		{
			// Invoke runs the rebuild on the thread owning the polyline and blocks until it
			// finishes.
			_actualCurve.Dispatcher.Invoke(
				() => _actualCurve.Points = BuildPoints());
		}

		public SummedFrequencyResponseCollection FrequencyResponse { get; }

		public override Shape Curve => _actualCurve;

		public override void Register(
			Func<double, double, Point> normalizer,
			Func<Point, Point> inversePointCalculator)
		{
			_pointsNormalizer = normalizer;

			FrequencyResponse.Altered += FrequencyResponse_Altered;

			Normalize();
		}

		public override void Normalize()
		{
			_actualCurve.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints());
		}

		/// <summary>
		/// Call only after Register: before it, and after disposal, the normalizer is null.
		/// </summary>
		public System.Windows.Media.PointCollection BuildPoints()
		{
			var responses = FrequencyResponse.GetList();

			var pointCollection = new System.Windows.Media.PointCollection(
				responses.Select(p => _pointsNormalizer(p.LogFrequency, p.ResponseSum)));

			return pointCollection;
		}

		/// <inheritdoc />
		public override void Update(Point point)
			=> Update(0, 0);

		/// <inheritdoc />
		public override void Update(double frequency, double gain)
			=> throw new NotSupportedException(Resources.NotApplicableForSumCurveExMsg);
		
		void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					FrequencyResponse.Altered -= FrequencyResponse_Altered;
					// The curve owns the collection it was given, so the collection must not be
					// used once the curve is disposed.
					FrequencyResponse.Dispose();

					_pointsNormalizer = null;
				}
			}

			// Repeat calls change nothing further.
			_isDisposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
