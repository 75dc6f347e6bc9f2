using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes an entity in the device model
  /// </summary>
  [Serializable]
  [DebuggerDisplay("{ObjectNumber} - {MethodNumber}")]
  public sealed class EntityId
  {
    /// <summary>
    /// Gets/Sets the GARSANIX object number for the entity
    /// </summary>
    [XmlAttribute("o")]
    public uint ObjectNumber { get; set; }

    /// <summary>
    /// Gets/Sets the GARSANIX method number for the entity
    /// </summary>
    [XmlAttribute("m")]
    public uint MethodNumber { get; set; }

    /// <summary>
    /// Used where storing the entity information in a collection, typically
    /// occurs when two dictionaries are being navigated as a pair
    /// </summary>
    public override bool Equals(object obj)
    {
      return this.Equals(obj as EntityId);
    }

    /// <summary>
    /// Strongly typed equatable method
    /// </summary>
    public bool Equals(EntityId obj)
    {
      if (obj == null)
        return false;

      if (object.ReferenceEquals(this, obj))
        return true;

      // Equality uses only the object and method numbers, the same fields GetHashCode uses.
      return ((ObjectNumber == obj.ObjectNumber &&
               MethodNumber == obj.MethodNumber));
    }

    /// <summary>
    /// Supports hashable collections
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        // For (1, 2): 13*7+1 = 92, then 92*7+2 = 646. Overflow wraps. Neither number may change
        // while the instance is a key in a hashed collection.
        int hash = 13;
        hash = (hash * 7) + ObjectNumber.GetHashCode();
        hash = (hash * 7) + MethodNumber.GetHashCode();

        return hash;
      }
    }
  }
}
