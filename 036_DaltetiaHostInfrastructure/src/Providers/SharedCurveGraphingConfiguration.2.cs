/*
 * Builds, once for the shared MEF instance, the chart styles and response frequency ranges used by
 * EQ and crossover graphs.
 */
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Providers;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(SharedCurveGraphingConfiguration))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SharedCurveGraphingConfiguration
    {
		
        #region Chart_Configuration_Shared_Range

        public ResponseFreqRangeCollection EqResponseRange { get; }

        public ResponseFreqRangeCollection XoverResponseRange { get; }

        #endregion


        #region Chart_Configuration_Shared_DataSource


        public ChartStyleInfo EqChartStyle { get; }

        public ChartStyleInfo XoverChartStyle { get; }

        public SharedCurveGraphingConfiguration()
        {
			
            var chartFactory = new ChartStylingFeaturesFactory();
			// A WPF TextBlock is passed to both style factories; creating it requires an STA
			// thread, so the constructor throws on any other thread.
			var el = new TextBlock();
            EqChartStyle = chartFactory.Create("eq", 10, 20000, -15, 15, el);
            XoverChartStyle = chartFactory.Create("xover", 10, 25590, -40, 15, 6, el);

            // Keeps only minor marks whose position truncates to an even integer: 4.0 and -2.5
            // (truncated to -2) stay, while 3.0 is dropped.
            XoverChartStyle.MagnitudeAxis.MinorMarks = XoverChartStyle.MagnitudeAxis.MinorMarks
                .Where(i => (int)i.Position % 2 == 0)
                .ToList()
                .AsReadOnly();


            var rangeFactory = new ResponseFreqRangeCollectionFactory();
			
            var eqRange = rangeFactory.Create(800, 96000, 10, new int[2] { 20000, 25590 }).ToList();
            var xoverRange = rangeFactory.Create(1000, 96000, 10, new int[1] { 25590 }).ToList();
			
            // Only the first collection produced by each factory call is kept.
            EqResponseRange = eqRange[0];
            XoverResponseRange = xoverRange[0];

            
        }
        #endregion
    }
}
