namespace Daltetia.Data.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml.Serialization;


    /// <summary>
    /// Represents copacetic, atomic data structure for ease of serialization
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Channel: {ChannelNumber,nq}, Items: {Items.Count,nq},  EQ Curves:{EqCurves.Count,nq}")]
    public sealed class InputDspChannelLogicalMap
    {
        #region Public Properties

        /// <summary>
        /// Gets/sets the DSP channel number that these items are associated with
        /// </summary>
        [XmlAttribute("chan")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// Gets/sets the list of Items associated with this channel
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<EntityId> Items { get; set; }

        /// <summary>
        /// Gets/sets the list of x-over eq curves and association with its members
        /// </summary>
        [XmlElement(ElementName = "eq")]
        public List<LogicalMapBase> EqCurves { get; set; }

        #endregion


        /// <summary>
        /// Default ctor
        /// </summary>
        public InputDspChannelLogicalMap()
        {
            // Both lists start empty when the XML has none of these elements. Each "eq" element is
            // read as one of the derived map types listed by XmlInclude on LogicalMapBase, chosen
            // by its xsi:type.
            this.Items = new List<EntityId>();
            this.EqCurves = new List<LogicalMapBase>();
        }
    }
}
