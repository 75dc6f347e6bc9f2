using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes a single identity of a quantisation group member
  /// </summary>
  [Serializable]
  [DebuggerDisplay("(Obj,Meth,Layer): ({ObjectNumber,nq}, {MethodNumber,nq}, {LayerNumber,nq})")]
  public sealed class LayerMember
  {
    /// <summary>
    /// A shortcut to the layer number
    /// </summary>
    [XmlIgnore]
    public uint LayerNumber { get; set; }

    /// <summary>
    /// The garsanix object number
    /// </summary>
    [XmlAttribute(AttributeName = "oid")]
    public uint ObjectNumber { get; set; }

    /// <summary>
    /// The garsanix method number
    /// </summary>
    [XmlAttribute(AttributeName = "mid")]
    public uint MethodNumber { get; set; }
  }
}
