using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Math;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Xml;
using System.Collections.Generic;

namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// Factory interface for creating <see cref="InputHighPassCurveViewModel"/> instances.
    /// </summary>
    public interface IInputHighPassCurveViewModelFactory
    {
        /// <summary>
        /// Creates a new <see cref="InputHighPassCurveViewModel"/>.
        /// </summary>
        /// <param name="name">Curve name.</param>
        /// <param name="label">Display label of the curve.</param>
        /// <param name="chartStyle">Current chart style.</param>
        /// <param name="responseRange">Frequency range of the curve.</param>
        /// <param name="minResponse">Minimum response value.</param>
        /// <param name="freqQuants">Available HP frequency steps.</param>
        /// <param name="initialFrequency">Starting HP corner frequency in Hz.</param>
        /// <param name="highPassFilters">Available high-pass filter types.</param>
        /// <param name="initialFilterId">ID of the initial high-pass filter.</param>
        InputHighPassCurveViewModel Create(
            string name,
            string label,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange,
            double minResponse,
            IReadOnlyList<IQuantisedItem> freqQuants,
            double initialFrequency,
            IReadOnlyList<ISupportedFilter> highPassFilters,
            int initialFilterId);
    }
}
