/*
 * XML-serializable preset metadata for one model and interface pair. Both numbers are written as
 * attributes, and PresetMembers as repeated pm elements of object and method numbers.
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

        [XmlElement(ElementName = "pm")]
        public List<DevicePresetEntityMemberInfoItem> PresetMembers { get; set; }
    }
}
