using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Lists the selectable input source channels for each model number. Channels is null if no
    /// ChanItem elements are present.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Model: {ModelNumber} Channel count: {Channels.Count}")]
    public sealed class DeviceInputSourceEnumValues
    {
        /// <summary>
        /// The model number of the device
        /// </summary>
        [XmlAttribute(AttributeName = "model")]
        public int ModelNumber { get; set; }

        /// <summary>
        /// A collection of channels that may be selected for processing on the given device type (model).
        /// </summary>
        [XmlElement(ElementName = "ChanItem")]
        public List<InputSourceChannelItem> Channels { get; set; }
    }
}
