/*
 * Declares a factory for bell curve view models. It takes a name and label, the response frequency
 * range, colours and chart style, separate quantisation lists for gain, frequency and width,
 * starting values for all three, and an all-pass mode flag.
 */
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Charting
{
    public interface IBellCurveViewModelFactory
    {
        BellCurveViewModel Create( string name
                                 , string label
                                 , ResponseFreqRangeCollection responseRange
                                 , IEqCurveColors colors
                                 , ChartStyleInfo chartStyle
                                 , IReadOnlyList<IQuantisedItem> GainQuants
                                 , IReadOnlyList<IQuantisedItem> FreqQuants
                                 , IReadOnlyList<IQuantisedItem> WidthQuants
                                 , double initialFrequency
                                 , double initialGain
                                 , double initialWidth
                                 , bool isAllPassFilterMode );
    }
}
