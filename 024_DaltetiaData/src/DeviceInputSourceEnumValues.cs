using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a collection of unique interface and source names
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Model: {ModelNumber} Channel count: {Channels.Count}")]
  public sealed class DeviceInputSourceEnumValues
  {
    /// <summary>
    /// Gets the device model number
    /// </summary>
    [XmlAttribute(AttributeName = "model")]
    public int ModelNumber { get; set; }

    /// <summary>
    /// Gets the channels
    /// </summary>
    [XmlElement(ElementName = "ChanItem")] 
    public List<InputSourceChannelItem> Channels { get; set; }
  }
}
