using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a set of device properties
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
  public sealed class DeviceEntityProperties
  {
    /// <summary>
    /// Gets/Sets the interface number that the property set refers to
    /// </summary>
    [XmlAttribute]
    public int InterfaceNumber { get; set; }

    /// <summary>
    /// Gets/Sets the model number that the property set refers to
    /// </summary>
    [XmlAttribute]
    public int ModelNumber { get; set; }

    /// <summary>
    /// Gets/Sets the collection of properties
    /// </summary>
    [XmlElement(ElementName ="prop")]
    public List<DeviceEntityProperty> Properties { get; set; }
  }
}
