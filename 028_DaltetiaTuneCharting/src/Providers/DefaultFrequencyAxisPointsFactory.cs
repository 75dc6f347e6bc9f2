namespace Daltetia.Tune.Charting.Providers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
   

	/// <summary>
    /// Creates a collection of frequency tick points for the frequency based x-axis values from a 
    /// start value to an end value
    /// </summary>
	internal sealed class DefaultFrequencyAxisPointsFactory
	{
		/// <summary>
		/// Creates a collection of frequency tick points for the frequency based x-axis values from a 
		/// start value to an end value
		/// </summary>
		/// <param name="startFrequency">decade start value frequency to include (i.e. 20Hz, 50Hz, 1kHz, etc.)</param>
		/// <param name="endFrequency">decade end value frequency to include (i.e. 20Hz, 50Hz, 1kHz, etc.)</param>
		public AxisTickPoints Create(int startFrequency, int endFrequency)
		{
			// Frequencies must be positive, since the axis is built from decade multiples.
			if (startFrequency < 1 || endFrequency < 1)
				throw new ArgumentOutOfRangeException();

			if (startFrequency > endFrequency)
				throw new ArgumentException();

			List<int> minorPoints = new List<int>();
			List<int> majorPoints = new List<int>();

			DecadeFrequencyCollection decades = new DecadeFrequencyCollection(startFrequency, endFrequency);

			// Decade values other than 1, 2 and 5 become minor ticks; the axis ends are left out
			// here because they are always major.
			decades.Where(i => i.DecadeFrequency >= startFrequency
								&& i.DecadeFrequency <= endFrequency
								&& i.DecadeFrequency != startFrequency
								&& i.DecadeFrequency != endFrequency
								&& i.Decade != 1 && i.Decade != 2 && i.Decade != 5)
					.ToList()
					.ForEach(i => minorPoints.Add(i.DecadeFrequency));

			// Must mirror the minor filter exactly so no frequency lands in both lists.
			decades.Where(i => i.DecadeFrequency >= startFrequency
								&& i.DecadeFrequency <= endFrequency
								&& (i.DecadeFrequency == startFrequency
									|| i.DecadeFrequency == endFrequency
									|| i.Decade == 1 || i.Decade == 2 || i.Decade == 5))
					.ToList()
					.ForEach(i => majorPoints.Add(i.DecadeFrequency));

			// The ends are added even when they are not decade multiples, e.g. 25 Hz, so the axis
			// is always labelled at both edges.
			if (!majorPoints.Contains(endFrequency))
				majorPoints.Add(endFrequency);

			if (!majorPoints.Contains(startFrequency))
				majorPoints.Add(startFrequency);

			// Both lists are filled out of order, with the ends appended last, so they are sorted
			// before use.
			Func<List<int>, IEnumerable<double>> convert = list => list.OrderBy(i => i).Select(i => (double) i);

			return new AxisTickPoints(startFrequency, convert(majorPoints), convert(minorPoints));
		}
	}
}
