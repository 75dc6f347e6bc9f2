/*
 * Produces a fixed time axis of 65 indexed points whose spacing doubles every eight points. The
 * first call builds the list and caches it in the shared instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Data.Providers
{
    [Export(typeof(IChartTimeSeriesFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ChartTimeSeriesFactory : IChartTimeSeriesFactory
    {
        private List<Item> _series;
        
        sealed class Item : ITimeSeriesItem
        {
            public int Index { get; internal set; }

            public TimeSpan Time { get; internal set; }
        }

        public IEnumerable<ITimeSeriesItem> Create()
        {
            // Later calls return fresh copies, so callers cannot alter the cached items. The first
            // call returns the cached list itself.
            if (this._series != null)
            {
                return new List<Item>(this._series.Select(i => new Item {Index = i.Index, Time = new TimeSpan(i.Time.Ticks)}));
            }
                
            this._series = new List<Item>
            {
                new Item {Index = 0, Time = new TimeSpan(0, 0, 00)}
            };
            // Each step makes eight points: 3, 6 .. 24 minutes, then 27, 33 .. 69, and so on, so
            // the last point lands at 5739 minutes.
            int[] stepSoon = {3, 6, 12, 24, 48, 96, 192, 384};
            int current = 3;
            int indexer = 1;
            foreach (var step in stepSoon)
            {
                for (var j = 0; j <= 7; j++)
                {
                    _series.Add(new Item {Index = indexer++, Time = new TimeSpan(0, current, 00)});
                    current = current + step;
                }
            }
            return _series;
        }
    }
}
