/*
 * Describes one XML entry, identified by Key, that gives a stroke opacity for the input-focus
 * state and for the resting state.
 */
using System.Xml.Serialization;

namespace Daltetia.Tune.Charting.Config
{
    [System.Diagnostics.DebuggerDisplay("{Key} InputFocus:{InputFocus,nq} Resting:{Resting,nq}")]
    [System.Serializable]
    public sealed class CurveStrokeOpacityConfiguration
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public double InputFocus { get; set; }

        [XmlAttribute]
        public double Resting { get; set; }
    }
}
