/*
 * XML-serializable description, keyed by model and interface number, of the members that make up a
 * device preset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO
{
    [Serializable]
    [DebuggerDisplay("Model: {ModelNumber}, Interface:{InterfaceNumber}")]
    public sealed class DevicePresetParseMetadata
    {
        [XmlAttribute]
        public int InterfaceNumber { get; set; }

        [XmlAttribute]
        public int ModelNumber { get; set; }

        /// <summary>
        /// Serialized as repeated pm elements directly under the parent element, with no wrapping
        /// list element.
        /// </summary>
        [XmlElement(ElementName = "pm")]
        public List<DevicePresetEntityMemberInfoItem> PresetMembers { get; set; }
    }
}
