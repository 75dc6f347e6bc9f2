using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a collection <see cref="EnumValueItem"/> to be associated with
  /// the supplied channel number
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Channel: {ChannelNumber.ToString(),nq}")]
  public class InputSourceChannelItem
  {
    /// <summary>
    /// Gets the channel number
    /// </summary>
    [XmlAttribute(AttributeName = "chan")]
    public int ChannelNumber { get; set; }

    /// <summary>
    /// Gets the collection of enums associated the channel number
    /// </summary>
    [XmlElement(ElementName = "item")] 
    public List<EnumValueItem> Items { get; set; }
  }
}
