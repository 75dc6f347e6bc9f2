/*
 * Shared, process-wide chart styles and response frequency ranges for EQ and crossover curves,
 * built once in the constructor. Both styles share one TextBlock. The crossover magnitude axis
 * keeps only every other minor mark.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(SharedCurveGraphingConfiguration))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SharedCurveGraphingConfiguration
    {
        public ResponseFreqRangeCollection EqResponseRange { get; }
        public ResponseFreqRangeCollection XoverResponseRange { get; }
        public ChartStyleInfo EqChartStyle { get; }
        public ChartStyleInfo XoverChartStyle { get; }

        public SharedCurveGraphingConfiguration()
        {
            var chartStyleFactory = new ChartStylingFeaturesFactory();
            // This single TextBlock is passed to both style factories.
            var dtip = new TextBlock();
            EqChartStyle = chartStyleFactory.Create("eq", 10, 20000, -15, 15, dtip);
            XoverChartStyle = chartStyleFactory.Create("xover", 10, 25590, -40, 15, 6, dtip);
            // The position is truncated to int, so a mark at 3.7 counts as 3 and is dropped, while
            // 4.2 counts as 4 and is kept.
            XoverChartStyle.MagnitudeAxis.MinorMarks = XoverChartStyle.MagnitudeAxis.MinorMarks.Where(i => (int)i.Position % 2 == 0).ToList().AsReadOnly();
            var respMgr = new ResponseFreqRangeCollectionFactory();
            // Only the first range the factory yields is kept; an empty result would throw here.
            EqResponseRange = respMgr.Create(800, 96000, 10, new[] { 20000, 25590 }).ToList()[0];
            XoverResponseRange = respMgr.Create(1000, 96000, 10, new[] { 25590 }).ToList()[0];
        }
    }
}
