/*
 * Describes one XML entry, identified by Key, that gives the stroke and fill opacities of a grab
 * handle, all read as attributes.
 */
using System.Xml.Serialization;

namespace Daltetia.Tune.Charting.Config
{
    [System.Diagnostics.DebuggerDisplay("{Key} StrokeOpacity:{StrokeOpacity,nq} FillOpacity:{FillOpacity,nq}")]
    [System.Serializable]
    public sealed class GrabHandleOpacityConfiguration
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public double StrokeOpacity { get; set; }

        [XmlAttribute]
        public double FillOpacity { get; set; }
    }
}
