/*
 * XML-serializable map for one input DSP channel layer. It holds entity ids for ordinary items and
 * a list of EQ curve maps, each read from repeated elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    /// <summary>Xml serialize friendly item. </summary>
    [Serializable]
    [DebuggerDisplay("Channel: {ChannelNumber}, Items: {Items.Count},  EQ Curves:{EqCurves.Count}")]
    public sealed class InputDspChannelLayerLogicalMap
    {
        [XmlIgnore]
        [XmlAttribute("desc")]
        public string Description { get; set; }

        [XmlIgnore]
        [XmlAttribute("chan")]
        public int ChannelNumber { get; set; }

        [XmlIgnore]
        [XmlAttribute("layer")]
        public int LayerNumber { get; set; }

        [XmlElement(ElementName = "item")]
        public List<EntityId> Items { get; set; }

        [XmlElement(ElementName = "eq")]
        public List<LogicalMapBase> EqCurves { get; set; }

        public InputDspChannelLayerLogicalMap()
        {
            this.Items = new List<EntityId>();
            // Both lists start empty so that a map with no item or eq elements still has lists to
            // iterate.
            this.EqCurves = new List<LogicalMapBase>();
        }
    }
}
