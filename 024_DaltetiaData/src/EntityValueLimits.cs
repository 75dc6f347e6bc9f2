using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes the legal ranges of entities for a given interface of a model of an output DSP
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
  public sealed class EntityValueLimits
  {
    /// <summary>
    /// Gets/Sets the interface number
    /// </summary>
    [XmlAttribute] 
    public int InterfaceNumber { get; set; }

    /// <summary>
    /// Gets/Sets the model number
    /// </summary>
    [XmlAttribute] 
    public int ModelNumber { get; set; }

    /// <summary>
    /// Gets/Sets the unique set of entities and their range of values
    /// </summary>
    [XmlElement( ElementName = "range" )] 
    public List<EntityLegalRange> EntityRanges { get; set; }
  }
}
