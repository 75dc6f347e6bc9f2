using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Legal ranges for parameters to be found in the OutputDsp_Entity_Limits.xml
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Obj:{ObjectNumber} Meth:{MethodNumber} - Garsanix (min, max): ({GarsanixLower}, {GarsanixUpper}),  Real ({RealLower}, {RealUpper})")]
  public sealed class EntityLegalRange
  {
    [XmlAttribute(AttributeName = "oid")]
    public uint ObjectNumber { get; set; }

    [XmlAttribute(AttributeName = "mid")]
    public uint MethodNumber { get; set; }

    /// <summary>
    /// The GARSANIX bounds are int, although scalar payloads are short.
    /// </summary>
    [XmlAttribute(AttributeName = "ocUp")]
    public int GarsanixUpper { get; set; }

    [XmlAttribute(AttributeName = "ocLow")] 
    public int GarsanixLower { get; set; }

    /// <summary>
    /// The real bounds pair with the GARSANIX bounds. Nothing here relates the two or checks lower
    /// against upper.
    /// </summary>
    [XmlAttribute(AttributeName = "rUp")]
    public double RealUpper { get; set; }

    [XmlAttribute(AttributeName = "rLow")]
    public double RealLower { get; set; }
  }
}
