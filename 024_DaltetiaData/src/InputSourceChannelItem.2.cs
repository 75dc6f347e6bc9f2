using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Associates an input source channel with an enumeration of input sources, mapping to a custom type.
    /// The DSP4000 device type for example [211], supports 2 channels ({ChannelNumber}=1 or 2) and a series of independant input sources for
    /// each channel.
    /// 
    /// Key of each {Items} is an input source type, which in turn defines the Garsanix mapping of all input source entitied
    /// that are introduced during DSP configuration, at runtime 
    /// 
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Channel: {ChannelNumber.ToString(),nq}")]
    public class InputSourceChannelItem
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
