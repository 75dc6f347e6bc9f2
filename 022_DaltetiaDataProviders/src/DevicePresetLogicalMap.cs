/*
 * XML-serializable preset map made of an Index attribute plus entity ids written as repeated item
 * elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    /// <summary>Xml serialize friendly item. </summary>
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class DevicePresetLogicalMap
    {
        [XmlAttribute]
        public int Index { get; set; }

        [XmlElement(ElementName = "item")]
        public List<EntityId> Items { get; set; }

        public DevicePresetLogicalMap()
        {
            // An empty list is created so that a map read with no item elements still has a
            // non-null list.
            this.Items = new List<EntityId>();
        }
    }
}
