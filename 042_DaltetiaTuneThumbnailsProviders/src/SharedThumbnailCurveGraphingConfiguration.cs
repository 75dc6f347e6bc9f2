/*
 * Builds the chart styles and response frequency ranges for drawing EQ and crossover thumbnail
 * curves and exports them through IThumbnailCurvesGraphingConfiguration. The shared creation
 * policy makes the composition container hand one instance to every importer. All values are set
 * once in the constructor behind get-only properties, so importers all read the same
 * configuration.
 */
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Providers;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Tune.Thumbnails.Providers
{
    /// <summary>
    /// Provides shared thumbnail curve graphing configuration to make thumbnail curve drawings consistent.
    /// </summary>
    [Export(typeof(IThumbnailCurvesGraphingConfiguration))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SharedThumbnailCurveGraphingConfiguration : IThumbnailCurvesGraphingConfiguration
    {
        public ResponseFreqRangeCollection EqResponseRange { get; }

        public ResponseFreqRangeCollection XoverResponseRange { get; }

        public ThumbnailChartStyleInfo EqChartStyle { get; }

        public ThumbnailChartStyleInfo XoverChartStyle { get; }

        public SharedThumbnailCurveGraphingConfiguration()
        {
            var chartStyleFactory = new ThumbnailChartStylingFeaturesFactory();
            // Both styles start at 10 but differ in the upper bound (20000 versus 25590) and in
            // the second-to-last value (-15 versus -40).
            EqChartStyle = chartStyleFactory.Create("eq", 10, 20000, -15, 15);
            XoverChartStyle = chartStyleFactory.Create("xover", 10, 25590, -40, 15);

            var respRangeFactory = new ResponseFreqRangeCollectionFactory();

            // The EQ call passes both 20000 and 25590, while the crossover call passes only 25590.
            var neededRespRanges =
                respRangeFactory.Create(EqLimits.ThumbnailStepCount, EqLimits.SampleRate, 10, new int[] { 20000, 25590 }).ToList();

            var neededXoverRespRanges =
                respRangeFactory.Create(XoverLimits.ThumbnailStepCount, XoverLimits.SampleRate, 10, new int[] { 25590 }).ToList();

            // Only the first collection of each result is kept, and indexing throws
            // ArgumentOutOfRangeException if the factory yields none.
            EqResponseRange = neededRespRanges[0];
            XoverResponseRange = neededXoverRespRanges[0];
        }
    }
}
