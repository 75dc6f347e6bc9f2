/*
 * Holds the brushes for output curves, filled by CurvePalletesProvider.FetchOutputPallete on the
 * application's UI thread; internal setters keep assignment inside this assembly. Every entry has
 * a HighOpacity twin built from the same colour config, differing only in the brush Opacity.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Daltetia.Tune.Charting.Config
{
    public sealed class OutputCurveBrushPallete
    {
        /// <summary>
        /// Keyed by bell Index from the XML; a duplicate Index makes the fetch throw before the
        /// palette exists.
        /// </summary>
        public IReadOnlyDictionary<int,SolidColorBrush> Bells { get; internal set; }

        public IReadOnlyDictionary<int,SolidColorBrush> HighOpacityBells { get; internal set; }

        public IReadOnlyDictionary<int,SolidColorBrush> XOvers { get; internal set; }

        public IReadOnlyDictionary<int,SolidColorBrush> HighOpacityXOvers { get; internal set; }

        public SolidColorBrush LowShelf { get; internal set; }

        public SolidColorBrush HighOpacityLowShelf { get; internal set; }

        public SolidColorBrush HighShelf { get; internal set; }

        public SolidColorBrush HighOpacityHighShelf { get; internal set; }

        public SolidColorBrush Fir { get; internal set; }

        public SolidColorBrush HighOpacityFir { get; internal set; }

        public SolidColorBrush SigmaLine  { get; internal set; }

        public SolidColorBrush HighOpacitySigmaLine { get; internal set; }

        public SolidColorBrush InputSigmaLine { get; internal set; }

        public SolidColorBrush HighOpacityInputSigmaLine { get; internal set; }
    }
}
