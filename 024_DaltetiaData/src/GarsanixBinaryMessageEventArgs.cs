/*
 * Carries one binary GARSANIX message as event data: the object, method and layer numbers, the
 * type id, the payload bytes and their count, each mapped to a short XML attribute name.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes the content of an GARSANIX binary message (eg blob)
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Binary: (Obj,Meth):({ObjectNumber}, {MethodNumber}), Payload:{Payload}, NumBytes:{NumBytes}  TypeId:{TypeId})")]
  public sealed class GarsanixBinaryMessageEventArgs : EventArgs
  {
    [XmlAttribute("oid")]
    public uint ObjectNumber { get; set; }

    [XmlAttribute("mid")]
    public uint MethodNumber { get; set; }

    [XmlAttribute("layer")]
    public ushort LayerNumber { get; set; }

    [XmlAttribute("tid")]
    public uint TypeId { get; set; }

    /// <summary>
    /// The outbound bindings set this from the payload length cast to short. Nothing here keeps it
    /// matched to Payload.
    /// </summary>
    [XmlAttribute("byteCount")]
    public short NumBytes { get; set; }

    [XmlAttribute("payload")]
    public byte[] Payload { get; set; }
  }
}
