/*
 * Carries one scalar GARSANIX message as event data, made up of the object, method and layer
 * numbers, a type id and a 16-bit payload.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes the content of an GARSANIX scalar message (eg int)
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Scalar: (Obj,Meth,layer):({ObjectNumber}, {MethodNumber}, {LayerNumber}), Payload:{Payload},  TypeId:{TypeId})")]
  public sealed class GarsanixScalarMessageEventArgs : EventArgs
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
    /// The volts and temperature bindings round the scaled value and clamp it to the short range
    /// before storing it here.
    /// </summary>
    [XmlAttribute("payload")]
    public short Payload { get; set; }
  }
}
