/*
 * Holds a keyed pair of opacities, named for nearness to a grab handle and to the zero line, read
 * as XML attributes.
 */
using System.Xml.Serialization;

namespace Daltetia.Tune.Charting.Config
{
    [System.Diagnostics.DebuggerDisplay("Near Grab Handle:{NearGrabHandle}   Near Zero Line:{NearZeroLine}")]
    [System.Serializable]
    public sealed class OpacityConfig
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public double NearGrabHandle { get; set; }

        [XmlAttribute]
        public double NearZeroLine { get; set; }
    }
}
