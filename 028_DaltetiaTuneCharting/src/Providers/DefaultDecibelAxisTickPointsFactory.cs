using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Tune.Charting.Providers
{
	/// <summary>
	/// Creates a collection of decibel tick points for the decibel based y-axis values from a 
	/// start value to an end value
	/// </summary>
	internal sealed class DefaultDecibelAxisTickPointsFactory
	{
		/// <summary>
		/// Creates a collection of decibel tick points for the decibel based y-axis values from a 
		/// start value to an end value
		/// </summary>
		/// <param name="minValue">negative start decibeltick value</param>
		/// <param name="maxValue">positive end decibel tick value</param>
		/// <param name="stepInterval">the step interval between major tick points</param>
		public AxisTickPoints Create(int minValue, int maxValue, int stepInterval)
		{
			// Bounds must straddle zero with room for one step, e.g. -12..12 with step 6;
			// otherwise no major grid can be built.
			if (minValue >= maxValue)
				throw new ArgumentException();

			if (minValue > 0 || maxValue < 0)
				throw new ArgumentOutOfRangeException();

			if (maxValue - minValue < stepInterval)
				throw new ArgumentOutOfRangeException();

			// Zero is always a major tick so the axis has a baseline.
			List<double> majorPoints = new List<double>(new double[] { 0 });

			// For -12 step 6 this gives |0 + -2| = 2, so the loop below yields -6 and -12, and the
			// filter keeps only -6.
			int minorStartIdx = System.Math.Abs(minValue % stepInterval + minValue / stepInterval);
			// Loop count for the positive side; values at or past maxValue are filtered out and
			// maxValue is added on its own, so the range can overshoot.
			int minorEndIdx = maxValue % stepInterval + maxValue / stepInterval;

			Enumerable.Range(1, minorEndIdx)
					.Select(i => i * stepInterval)
					.Where(i => i < maxValue)
					.ToList()
					.ForEach(i => majorPoints.Add(i));

			// The end values are added explicitly so they are major ticks even when they are not a
			// multiple of stepInterval.
			majorPoints.Add(maxValue);

			Enumerable.Range(1, minorStartIdx)
					.Select(i => i * -stepInterval)
					.Where(i => i > minValue)
					.ToList()
					.ForEach(i => majorPoints.Add(i));

			majorPoints.Add(minValue);

			// Sorting puts the positive and negative passes into one ascending order.
			majorPoints = majorPoints.OrderBy(i => i).ToList();

			IEnumerable<int> positives = Enumerable.Range(1, maxValue);
			IEnumerable<int> negatives = Enumerable.Range(1, System.Math.Abs(minValue)).Select(i => -i);

			// Every whole decibel that is not a major tick becomes a minor tick, so minor spacing
			// is always 1 dB.
			var minorPoints = positives.Union(negatives)
										.Select(i => (double)i)
										.Except(majorPoints)
										.OrderBy(i => i);

			return new AxisTickPoints(0, majorPoints.ToArray(), minorPoints.ToArray());
		}
	}
}
