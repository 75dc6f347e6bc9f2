/*
 * Holds the brushes for input curves, filled by CurvePalletesProvider.FetchInputPalette from an
 * embedded XML file; internal setters mean only this assembly assigns them. Most colours come as a
 * pair, a normal brush and a high-opacity brush, which share RGB and alpha and differ only in
 * brush Opacity.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Daltetia.Tune.Charting.Config
{
    public sealed class InputCurveBrushPallete
    {
        /// <summary>
        /// Keyed by each configured bell's Index.
        /// </summary>
        public IReadOnlyDictionary<int,SolidColorBrush> Bells { get; internal set; }

        public IReadOnlyDictionary<int,SolidColorBrush> LowShelfs { get; internal set; }

        public SolidColorBrush FirHighShelf { get; internal set; }

        public SolidColorBrush HighPass { get; internal set; }

        public SolidColorBrush SigmaLine { get; internal set; }
        
        public IReadOnlyDictionary<int,SolidColorBrush> HighOpacityBells { get; internal set; }

        public IReadOnlyDictionary<int,SolidColorBrush> HighOpacityLowShelfs { get; internal set; }

        public SolidColorBrush HighOpacityFirHighShelf { get; internal set; }

        public SolidColorBrush HighOpacityHighPass { get; internal set; }

        public SolidColorBrush HighOpacitySigmaLine { get; internal set; }
        
        public SolidColorBrush GroupSigmaLine { get; internal set; }
    }
}
