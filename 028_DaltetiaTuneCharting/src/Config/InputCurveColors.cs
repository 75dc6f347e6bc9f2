/*
 * Groups the input-curve colour settings as XmlSerializer reads them: lists of bell and low-shelf
 * entries, single entries for the high shelf, the high pass and both sigma lines, and three keyed
 * opacity lists. The lists carry XmlElement names, so their items appear as repeated sibling
 * elements with no wrapper element around them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Daltetia.Graphing.Services;

namespace Daltetia.Tune.Charting.Config
{
    [System.Serializable]
    public sealed class InputCurveColors
    {
        [XmlElement( ElementName = "bell" )]
        public List<CurveColorConfig> Bells { get; set; }

        [XmlElement( ElementName = "lowshelf" )]
        public List<CurveColorConfig> LowShelfs { get; set; }

        public CurveColorConfig HighShelf { get; set; }

        public CurveColorConfig HighPass { get; set; }

        public CurveColorConfig SigmaLine { get; set; }

        public CurveColorConfig GroupSigmaLine { get; set; }


        [XmlElement( ElementName = "CurveStrokeOpacity" )]
        public List<CurveStrokeOpacityConfiguration> CurveStrokesOpacity { get; set; }

        [XmlElement( ElementName = "GrabHandleOpacity" )]
        public List<GrabHandleOpacityConfiguration> GrabHandlesOpacity { get; set; }

        [XmlElement( ElementName = "OpacityConfig" )]
        public List<OpacityConfig> OpacityConfigs { get; set; }
    }
}
