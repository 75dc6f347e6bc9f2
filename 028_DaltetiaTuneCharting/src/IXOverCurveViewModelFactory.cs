using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Math;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Xml;
using System.Collections.Generic;

namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// Factory interface for creating <see cref="XOverCurveViewModel"/> instances.
    /// </summary>
    public interface IXOverCurveViewModelFactory
    {
        /// <summary>
        /// Creates a new <see cref="XOverCurveViewModel"/> for the given LP/HP crossover parameters.
        /// </summary>
        /// <param name="name">Curve name identifier.</param>
        /// <param name="label">Display name of the xover curve.</param>
        /// <param name="chartStyle">Style information of the chart.</param>
        /// <param name="colors">Color set for the LP and HP curves of this crossover.</param>
        /// <param name="highPassResponseRange">Frequency range of the HP curve.</param>
        /// <param name="highPassQuantizedValues">List of available HP frequency values.</param>
        /// <param name="initialHighPassFrequency">Initial HP corner frequency in Hz.</param>
        /// <param name="highPassFilters">Available high-pass filter types.</param>
        /// <param name="initialHighPassFilterId">ID of the initial high-pass filter.</param>
        /// <param name="lowPassResponseRange">Frequency range of the LP curve.</param>
        /// <param name="lowPassQuantizedValues">List of available LP frequency values.</param>
        /// <param name="initialLowPassFrequency">Initial LP corner frequency in Hz.</param>
        /// <param name="lowPassFilters">Available low-pass filter types.</param>
        /// <param name="initialLowPassFilterId">ID of the initial low-pass filter.</param>
        /// <param name="readOnly">Whether the curve is read-only.</param>
        XOverCurveViewModel Create(
            string name,
            string label,
            ChartStyleInfo chartStyle,
            IEqCurveColors colors,
            ResponseFreqRangeCollection highPassResponseRange,
            IReadOnlyList<IQuantisedItem> highPassQuantizedValues,
            double initialHighPassFrequency,
            IReadOnlyList<ISupportedFilter> highPassFilters,
            int initialHighPassFilterId,
            ResponseFreqRangeCollection lowPassResponseRange,
            IReadOnlyList<IQuantisedItem> lowPassQuantizedValues,
            double initialLowPassFrequency,
            IReadOnlyList<ISupportedFilter> lowPassFilters,
            int initialLowPassFilterId,
            bool readOnly);
    }
}
