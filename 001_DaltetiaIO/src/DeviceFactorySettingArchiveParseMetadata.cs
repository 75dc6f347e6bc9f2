/*
 * XML-serializable factory-settings metadata for one model and interface pair. The numbers become
 * attributes, and DirectCopyMembers become repeated dcm elements. Info, having no XML attribute,
 * is written as a child element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO
{
    [Serializable]
    [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
    public sealed class DeviceFactorySettingArchiveParseMetadata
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
