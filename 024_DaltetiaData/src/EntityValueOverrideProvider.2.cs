using System;

namespace Daltetia.Data
{
    /// <summary>
    /// Encapsulates functionality that allows certain properties to be changed on entities, during runtime.
    /// </summary>
    public sealed class EntityValueOverrideProvider
    {
        /// <summary>
        /// Only GetAllModule entities accept a layer change. Every other entity type throws,
        /// including null, because the is-check fails for it.
        /// </summary>
        public void SetLayer(EntityBase entity, ushort layerValue)
        {
            if (entity is GetAllModule)
            {
                entity.LayerNumber = layerValue;
            }
            else
            {
                throw new NotSupportedException("Operation on value not supported");
            }
        }
    }
}
