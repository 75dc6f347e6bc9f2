using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// One channel's fall-over options, given as key and protocol value pairs.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Channel: {ChannelNumber.ToString(),nq}")]
    public class FallOverChannelItem
    {
        /// <summary>
        /// The channel number in this context may be 1 or 2
        /// </summary>
        [XmlAttribute(AttributeName = "chan")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// Items that will be enumerated as part of a streaming operation, used to convert
        /// garsanix integers to model domain values.
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<EnumValueItem> Items { get; set; }
    }
}
