using System;

namespace Daltetia.Data
{
  /// <summary>
  /// Allows updating of the GARSANIX value held by an <see cref="EntityBase"/>
  /// When it's a value that maps 1 to 1
  /// </summary>
  public sealed class EntityValueOverrideProvider
  {
    /// <summary>
    /// Sets the value of the layer for the supplied entity to the specified value
    /// </summary>
    public void SetLayer(EntityBase entity, ushort layerValue)
    {
      // Only GetAllModule instances are accepted. Any other entity, including null, throws
      // NotSupportedException.
      if (entity is GetAllModule)
      {
        entity.LayerNumber = layerValue;
      }
      else throw new NotSupportedException("Operation on value not supported");
    }
  }
}
