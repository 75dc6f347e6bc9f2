using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using System.Collections.Generic;

// Shared thumbnail-curve contracts: implemented by 042 (Daltetia.Tune.Thumbnails.Providers, loaded by
// MEF) and imported by 011 and 027. They name 036's DriveModule, so they live in a part that references
// 036 and that 011, 027 and 042 all reference.
namespace Daltetia.Tune.Thumbnails
{
    public interface IThumbnailFrequencyResponseCalculator
    {
        string Name { get; }

        FrequencyResponseCollection FrequencyResponse { get; }
    }

    public interface IThumbnailCurvesGraphingConfiguration
    {
        ResponseFreqRangeCollection EqResponseRange { get; }

        ResponseFreqRangeCollection XoverResponseRange { get; }

        ThumbnailChartStyleInfo EqChartStyle { get; }

        ThumbnailChartStyleInfo XoverChartStyle { get; }
    }

    public interface IInputEqThumbnailCurveFactory
    {
        IInputEqThumbnailCurveResult Create(DriveModule module);
    }

    public interface IInputEqThumbnailCurveResult
    {
        SumEqThumbnailCurve Curve { get; }

        /// <summary>
        /// Null when the module has no group contribution.
        /// </summary>
        SumEqThumbnailCurve GroupCurve { get; }

        IInputChannelGroupsContributionModel GroupContribution { get; }

        ThumbnailChartStyleInfo ChartStyle { get; }
    }

    public interface IOutputEqThumbnailCurveFactory
    {
        IOutputEqThumbnailCurveResult Create(IOutputDspModel channel);
    }

    public interface IOutputEqThumbnailCurveResult
    {
        SumEqThumbnailCurve Curve { get; }

        /// <summary>
        /// The bell and shelf calculators that feed the curve; the holder of the curve releases them
        /// with it.
        /// </summary>
        IReadOnlyList<IThumbnailFrequencyResponseCalculator> Calculators { get; }

        ThumbnailChartStyleInfo ChartStyle { get; }
    }

    public interface IOutputXOverThumbnailCurveFactory
    {
        IOutputXoverThumbnailCurveResult Create(IOutputDspModel channel);
    }

    public interface IOutputXoverThumbnailCurveResult
    {
        SumEqThumbnailCurve Curve { get; }

        IThumbnailFrequencyResponseCalculator HighPassCalculator { get; }

        IThumbnailFrequencyResponseCalculator LowPassCalculator { get; }

        IOutputDspModel Channel { get; }

        ThumbnailChartStyleInfo ChartStyle { get; }
    }
}
