/*
 * Holds a splitter's grid row and column; XML serialization writes them as attributes named r and
 * c.
 */
using System;

namespace Daltetia.Core.Behaviors.Providers
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("(Row,Col) : ({Row}, {Col})", Target = typeof(GridSplitterInfo))]
    public sealed class GridSplitterInfo
    {
        [System.Xml.Serialization.XmlAttribute("r")]
        public int Row { get; set; }

        [System.Xml.Serialization.XmlAttribute("c")]
        public int Col { get; set; }
    }
}
