using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// Represents a copacetic atomic data structure for ease of serialization
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Channel: {ChannelNumber}, Items: {Items.Count}")]
    public sealed class PhysicalInputSourceChannelLogicalMap
    {
        #region Public Properties

        /// <summary>
        /// Gets/sets the physical input source channel number that the items are associated with
        /// </summary>
        [XmlAttribute("chan")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// Gets/sets the list of items associated with this channel
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<EntityId> Items { get; set; }

        #endregion


        /// <summary>
        /// Default ctor
        /// </summary>
        public PhysicalInputSourceChannelLogicalMap()
        {
            // Items starts empty, so a physical input source channel with no "item" elements
            // enumerates as empty rather than null.
            this.Items = new List<EntityId>();
        }
    }
}
