/*
 * Builds view models for three kinds of shelf EQ curve: low shelf, high shelf and input FIR high
 * shelf. Each call takes a name, a label, a color set, the chart style and a response frequency
 * range. It also takes separate quantised step lists for gain, frequency and slope, along with the
 * starting values for the curve.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Math;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Xml;
using System.Collections.Generic;

namespace Daltetia.Tune.Charting
{
    public interface IShelfCurveViewModelFactory
    {
        /// <summary>
        /// The low shelf and high shelf methods take identical parameter lists, so a caller can
        /// build either kind from the same settings.
        /// </summary>
        LowShelfEqCurveViewModel CreateLowShelfCurve(
            string name,
            string label,
            IEqCurveColors colors,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange, 
            IReadOnlyList<IQuantisedItem> gainQuants,
            IReadOnlyList<IQuantisedItem> freqQuants,
            IReadOnlyList<IQuantisedItem> slopeQuants,
            double initialFrequency,
            double initialGain,
            double initialSlope,
            bool flattenVisible);

        HighShelfEqCurveViewModel CreateHighShelfCurve(
            string name,
            string label,
            IEqCurveColors colors,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange,
            IReadOnlyList<IQuantisedItem> gainQuants,
            IReadOnlyList<IQuantisedItem> freqQuants,
            IReadOnlyList<IQuantisedItem> slopeQuants,
            double initialFrequency,
            double initialGain,
            double initialSlope,
            bool flattenVisible);

        /// <summary>
        /// Unlike the other two, this takes no initial slope and an isEnabled flag instead of
        /// flattenVisible, though slope steps are still supplied.
        /// </summary>
        InputFirHighShelfEqCurveViewModel CreateInputFirHighShelfCurve(
            string name,
            string label,
            IEqCurveColors colors,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange,
            IReadOnlyList<IQuantisedItem> gainQuants,
            IReadOnlyList<IQuantisedItem> freqQuants,
            IReadOnlyList<IQuantisedItem> slopeQuants,
            double initialFrequency,
            double initialGain,
            bool isEnabled);
    }
}
