using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a single name and corresponding GARSANIX enum value
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Key: {Key}, Garsanix value:{Value}")]
  public class EnumValueItem
  {
    /// <summary>
    /// Gets the Garsanix identifier that matches the GARSANIX enum value for an interface
    /// </summary>
    [XmlAttribute]
    public int Value { get; set; }

    /// <summary>
    /// Gets the prompt string
    /// </summary>
    [XmlAttribute]
    public string Key { get; set; }
  }
}
