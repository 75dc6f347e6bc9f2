/*
 * Serializable snapshot of a grid layout, holding row and column lengths, the cells that hold
 * splitters and the grid's rendered size. The factory fills it from a live Grid. Height and width
 * serialize as the short XML attributes h and w.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;

namespace Daltetia.Core.Behaviors.Providers
{
    [Serializable]
    [DebuggerDisplay("ActualHeight: {ActualHeight}, ActualWidth: {ActualWidth}", Target = typeof(SplitGridLayout))]
    public sealed class SplitGridLayout
    {
        public Collection<SplitGridLayoutLength> Rows { get; set; }

        public Collection<SplitGridLayoutLength> Cols { get; set; }

        public Collection<GridSplitterInfo> SplitterGridPositions { get; set; }

        [XmlAttribute("h")]
        public double ActualHeight { get; set; }

        [XmlAttribute("w")]
        public double ActualWidth { get; set; }

        /// <summary>
        /// All three collections start empty so callers can add items at once, though the setters
        /// can still replace them.
        /// </summary>
        public SplitGridLayout()
        {
            Rows = new Collection<SplitGridLayoutLength>();
            Cols = new Collection<SplitGridLayoutLength>();
            SplitterGridPositions = new Collection<GridSplitterInfo>();
        }
    }
}
