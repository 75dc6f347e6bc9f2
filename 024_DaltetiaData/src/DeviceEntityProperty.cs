using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models the properties of a device entity
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Model:{IsWriteable}, IsReadable:{IsReadable}")]
  public sealed class DeviceEntityProperty
  {
    /// <summary>
    /// Gets/Sets the GARSANIX object number
    /// </summary>
    [XmlAttribute(AttributeName = "oid")]
    public uint ObjectNumber { get; set; }

    /// <summary>
    /// Gets/Sets the GARSANIX method number
    /// </summary>
    [XmlAttribute(AttributeName = "mid")]
    public uint MethodNumber { get; set; }

    /// <summary>
    /// Gets/Sets the Daltetia layer number
    /// </summary>
    [XmlAttribute(AttributeName = "layer")]
    public ushort LayerNumber { get; set; }

    /// <summary>
    /// Gets/Sets whether the property is volatile
    /// </summary>
    [XmlAttribute(AttributeName = "vol")]
    public bool IsVolatile { get; set; }

    /// <summary>
    /// Gets/Sets whether the property is writeable
    /// </summary>
    [XmlAttribute(AttributeName = "w")]
    public bool IsWriteable { get; set; }

    /// <summary>
    /// Gets/Sets whether the property is readable
    /// </summary>
    [XmlAttribute(AttributeName = "r")]
    public bool IsReadable {get; set;}
  }
}
