/*
 * XML-serializable metadata for one model and interface pair. Model and interface are written as
 * attributes, and DirectCopyMembers as repeated dcm elements, each an ArchiveEntityMemberInfoItem.
 * Info has no XML attribute, so it serializes as a child element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO
{
    [Serializable]
    [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
    public sealed class DeviceCloneArchiveParseMetadata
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
