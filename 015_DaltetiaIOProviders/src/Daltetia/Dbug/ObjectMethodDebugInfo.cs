using System;
using System.Xml.Serialization;

namespace Daltetia.Dbug
{
    /// <summary>
    /// Debug description of one object/method/layer of a device model with its raw value range.
    /// </summary>
    [Serializable]
    public sealed class ObjectMethodDebugInfo
    {
        [XmlAttribute(AttributeName = "o")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute(AttributeName = "m")]
        public uint MethodNumber { get; set; }

        [XmlAttribute(AttributeName = "l")]
        public ushort LayerNumber { get; set; }

        [XmlAttribute(AttributeName = "min")]
        public int MinValue { get; set; }

        [XmlAttribute(AttributeName = "max")]
        public int MaxValue { get; set; }
    }
}
