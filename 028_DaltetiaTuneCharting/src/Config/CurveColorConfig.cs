/*
 * Holds one colour entry read from XML: an index, RGBA bytes, two numeric opacities and four
 * opacity fields kept as text. Every property is an XML attribute, not a child element.
 */
using System.Xml.Serialization;

namespace Daltetia.Tune.Charting.Config
{
    /// <summary>
    /// The debugger view leaves out Alpha, Opacity and HighOpacity, and ",nq" shows the four text
    /// fields without quotes.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Index} (R, G, B) ({Red}, {Green}, {Blue}) CurveStrokeOpacity: {CurveStrokeOpacity,nq} GrabHandleOpacity: {GrabHandleOpacity,nq} InputFocusOpacityFill: {InputFocusOpacityFill,nq} RestingOpacityFill: {RestingOpacityFill,nq}")]
    [System.Serializable]
    public sealed class CurveColorConfig
    {
        [XmlAttribute]
        public int Index { get; set; }

        [XmlAttribute]
        public byte Red { get; set; }
        [XmlAttribute]
        public byte Green { get; set; }
        [XmlAttribute]
        public byte Blue { get; set; }
        [XmlAttribute]
        public byte Alpha { get; set; }

        /// <summary>
        /// Opacity of the resting and of the highlighted palette brush (CurvePalletesProvider).
        /// </summary>
        [XmlAttribute]
        public double Opacity { get; set; }
        [XmlAttribute]
        public double HighOpacity { get; set; }


        /// <summary>
        /// Stored as a string in the XML, unlike the numeric Opacity and HighOpacity.
        /// </summary>
        [XmlAttribute]
        public string CurveStrokeOpacity { get; set; }

        [XmlAttribute]
        public string GrabHandleOpacity { get; set; }

        [XmlAttribute]
        public string InputFocusOpacityFill { get; set; }
        [XmlAttribute]
        public string RestingOpacityFill { get; set; }
    }
}
