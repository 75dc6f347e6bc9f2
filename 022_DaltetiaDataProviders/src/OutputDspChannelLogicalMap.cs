namespace Daltetia.Data.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml.Serialization;


    /// <summary>
    /// Represents a copacetic atomic data structure for ease of serialization
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Channel: {ChannelNumber,nq}, {Items.Count,nq} item(s),  EQ Curves:{EqCurves.Count,nq}")]
    public sealed class OutputDspChannelLogicalMap
    {
        #region Public Properties

        /// <summary>
        /// Gets/sets the DSP channel number that these items are associated with
        /// </summary>
        [XmlAttribute("chan")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// Gets /sets the bridge configuration commands (if any)
        /// </summary>
        public BridgeConfiguration BridgeConfig { get; set; }

        /// <summary>
        /// Gets/sets the List of items associated with this channel
        /// </summary>
        /// 
        [XmlElement(ElementName = "item")]
        public List<EntityId> Items { get; set; }


        /// <summary>
        /// Gets/sets the list of limiter items
        /// </summary>
        [XmlElement(ElementName = "limtr")]
        public List<LogicalMapBase> LimiterItems { get; set; }
        

        /// <summary>
        /// Gets/sets the list of eq curves and association with its members
        /// </summary>
        /// 
        [XmlElement(ElementName = "eq")]
        public List<LogicalMapBase> EqCurves { get; set; }

        #endregion


        /// <summary>
        /// Default ctor
        /// </summary>
        public OutputDspChannelLogicalMap()
        {
            // All lists start empty for channels whose XML lacks those elements. LimiterItems and
            // EqCurves hold derived map types, resolved through the XmlInclude list on
            // LogicalMapBase.
            this.Items = new List<EntityId>();
            this.EqCurves = new List<LogicalMapBase>();
            this.LimiterItems = new List<LogicalMapBase>();
            // BridgeConfig is created here, so it is non-null even when the XML has no
            // BridgeConfig element. Code can read it without a null check.
            this.BridgeConfig = new BridgeConfiguration();
        }
    }
}
