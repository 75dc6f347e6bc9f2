using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a collection of unique interface and source names. Used where interface
  /// number is a range of values. Often the case when the attribute is inherited by
  /// target entities.
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Model: {ModelNumber}, Interface range: {FromInterfaceNumber} .. {ToInterfaceNumber}")]
  public sealed class DeviceInputSourceFallOverEnumValues
  {
    /// <summary>
    /// Gets/Sets the device model number
    /// </summary>
    [XmlAttribute(AttributeName = "model")]
    public int ModelNumber { get; set; }

    /// <summary>
    /// Gets/Sets the starting interface number of the range
    /// </summary>
    [XmlAttribute(AttributeName = "ifStart")]
    public int FromInterfaceNumber { get; set; }

    /// <summary>
    /// Gets/Sets the ending interface number of the range
    /// </summary>
    [XmlAttribute(AttributeName = "ifEnd")]
    public int ToInterfaceNumber { get; set; }

    /// <summary>
    /// Gets the channels
    /// </summary>
    [XmlElement(ElementName = "ChanItem")]
    public List<FallOverChannelItem> Channels { get; set; }
  }
}
