/*
 * XML-serializable description, keyed by model and interface number, of which clone archive
 * members are copied directly.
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

        /// <summary>
        /// Serialized as repeated dcm elements directly under the parent element, with no wrapping
        /// list element.
        /// </summary>
        [XmlElement(ElementName = "dcm")]
        public List<ArchiveEntityMemberInfoItem> DirectCopyMembers { get; set; }
    }
}
