/*
 * Groups the output-curve colour settings as XmlSerializer reads them. Unlike the input set, it
 * has single low-shelf, FIR and input sigma-line entries and a list of crossover entries. Bells,
 * crossovers and the three keyed opacity lists use XmlElement, so each item is a repeated sibling
 * element with no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daltetia.Tune.Charting.Config
{
    [System.Serializable]
    public sealed class OutputCurveColors
    {
        [XmlElement( ElementName = "bell" )]
        public List<CurveColorConfig> Bells { get; set; }

        public CurveColorConfig LowShelf { get; set; }

        public CurveColorConfig HighShelf { get; set; }

        public CurveColorConfig Fir { get; set; }

        public CurveColorConfig SigmaLine { get; set; }

        public CurveColorConfig InputSigmaLine { get; set; }

        [XmlElement( ElementName = "xover" )]
        public List<CurveColorConfig> XOvers { get; set; }


        [XmlElement( ElementName = "CurveStrokeOpacity" )]
        public List<CurveStrokeOpacityConfiguration> CurveStrokesOpacity { get; set; }

        [XmlElement( ElementName = "GrabHandleOpacity" )]
        public List<GrabHandleOpacityConfiguration> GrabHandlesOpacity { get; set; }

        [XmlElement( ElementName = "OpacityConfig" )]
        public List<OpacityConfig> OpacityConfigs { get; set; }
    }
}
