using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daltetia.Dbug
{
    /// <summary>
    /// Debug description of every object/method of one model and interface number.
    /// </summary>
    [Serializable]
    [XmlRoot("dbug")]
    public sealed class DeviceDebugInfo
    {
        [XmlAttribute(AttributeName = "model")]
        public int ModelNo { get; set; }

        [XmlAttribute(AttributeName = "if")]
        public int InterfaceNo { get; set; }

        [XmlElement(ElementName = "i")]
        public List<ObjectMethodDebugInfo> Items { get; set; } = new List<ObjectMethodDebugInfo>();
    }
}
