/*
 * XML-serializable settings-archive metadata keyed by model and interface attributes.
 * DirectCopyMembers serialize as repeated dcm elements, and Info, which has no attribute,
 * serializes as a child element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO
{
    [Serializable]
    [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
    public sealed class DeviceSettingArchiveParseMetadata
    {
        public string Info { get; set; }

        [XmlAttribute]
        public int InterfaceNumber { get; set; }

        [XmlAttribute]
        public int ModelNumber { get; set; }

        [XmlElement(ElementName = "dcm")]
        public List<ArchiveEntityMemberInfoItem> DirectCopyMembers { get; set; }
    }
}
