/*
 * Serializable wrapper around one layer's entity list, the root object the layer model factory
 * deserializes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Daltetia.Data.Providers
{
    /// <summary>Xml serialize friendly item. </summary>
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class LayerEntities
    {
        public List<EntityBase> Entities { get; set; }
    }
}
