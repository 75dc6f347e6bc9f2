using System;
using System.Collections.Generic;
using LiveCharts;
using Daltetia.Data;

namespace Daltetia.Device.Logs
{
    /// <summary>
    /// The chart points of one channel log, kept in step with the log entity until disposed.
    /// </summary>
    public interface ILogEntityDependency : IDisposable
    {
        /// <summary>The log entity the points are read from.</summary>
        EntityBase LogSource { get; }

        /// <summary>Lower end of the display range the points are scaled onto.</summary>
        double MinValue { get; }

        /// <summary>Upper end of the display range the points are scaled onto.</summary>
        double MaxValue { get; }

        /// <summary>One point per time slot; a slot without a reading is NaN.</summary>
        IChartValues Values { get; }

        /// <summary>Indexes of the time slots the log marks as holding no valid reading.</summary>
        IReadOnlyList<int> MarkerPoints { get; }
    }
}
