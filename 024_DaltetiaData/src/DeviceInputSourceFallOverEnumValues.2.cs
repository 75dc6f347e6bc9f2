using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// A configurable model that controls whether the device should source content from a fall-over input.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Model: {ModelNumber}, Interface range: {FromInterfaceNumber} .. {ToInterfaceNumber}")]
    public sealed class DeviceInputSourceFallOverEnumValues
    {
        /// <summary>
        /// The model number for the given interface that uses this input source model
        /// </summary>
        [XmlAttribute(AttributeName = "model")]
        public int ModelNumber { get; set; }

        /// <summary>
        /// First interface number of the range this fall-over mapping applies to.
        /// </summary>
        [XmlAttribute(AttributeName = "ifStart")]
        public int FromInterfaceNumber { get; set; }

        /// <summary>
        /// Last interface number of the range. Nothing here checks that it is not below
        /// FromInterfaceNumber.
        /// </summary>
        [XmlAttribute(AttributeName = "ifEnd")]
        public int ToInterfaceNumber { get; set; }

        /// <summary>
        /// Per-channel fall-over options, each read from a ChanItem element.
        /// </summary>
        [XmlElement(ElementName = "ChanItem")]
        public List<FallOverChannelItem> Channels { get; set; }
    }
}
