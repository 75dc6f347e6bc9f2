using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes a quantisation group that contains one or more instances of
  /// <see cref="LayerMember"/>
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Layer: {LayerNumber} {LayerMembers.Count} item(s)")]
  public sealed class Layer
  {
    /// <summary>
    /// Initialises a new instance
    /// </summary>
    public Layer()
    {
      // Created here, so an XML layer with no items yields an empty list rather than null.
      this.LayerMembers = new List<LayerMember>();
    }

    /// <summary>
    /// The logical layer number
    /// </summary>
    [XmlAttribute(AttributeName = "layer")]
    public int LayerNumber { get; set; }

    /// <summary>
    /// A collection of entities considered to quantised as a group
    /// </summary>
    [XmlElement(ElementName = "item")]
    public List<LayerMember> LayerMembers { get; set; }
  }
}
