using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes the relationship between/ a unique object/method/datatype
  /// </summary>
  [Serializable]
  [DebuggerDisplay("(Obj, Meth): ({ObjectNumber,nq}, {MethodNumber,nq}),  Type No: {MethodDataType,nq}")]
  public class ObjectMethodAssignment
  {
    /// <summary>
    /// The garsanix object number applicable to a layer member
    /// </summary>
    [XmlAttribute( AttributeName = "o" )]
    public uint ObjectNumber { get; set; }

    /// <summary>
    /// The garsanix method number applicable to a layer member
    /// </summary>
    [XmlAttribute( AttributeName = "m" )]
    public uint MethodNumber { get; set; }

    /// <summary>
    /// The garsanix method data type applicable to a layer member
    /// </summary>
    [XmlAttribute( AttributeName = "mt" )]
    public uint MethodDataType { get; set; }
  }
}
