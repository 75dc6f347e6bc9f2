/*
 * Contract for a factory producing a sequence of time-series items.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
    public interface IChartTimeSeriesFactory
    {
        IEnumerable<ITimeSeriesItem> Create();
    }
}
