using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Respresents a set of properties that apply to an Entity type. The model and type associate this set of properties with an entity
    /// via the common name and value of these attributes.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Model:{IsWriteable}, IsReadable:{IsReadable}")]
    public sealed class DeviceEntityProperty
    {
        /// <summary>
        /// The garsanix object number
        /// </summary>
        [XmlAttribute(AttributeName = "oid")]
        public uint ObjectNumber { get; set; }

        /// <summary>
        /// The Garsanix Method id
        /// </summary>
        [XmlAttribute(AttributeName = "mid")]
        public uint MethodNumber { get; set; }

        /// <summary>
        /// The Garsanix layer number
        /// </summary>
        [XmlAttribute(AttributeName = "layer")]
        public ushort LayerNumber { get; set; }

        /// <summary>
        /// Value indicating if the entity is volatile
        /// </summary>
        [XmlAttribute(AttributeName = "vol")]
        public bool IsVolatile { get; set; }


        /// <summary>
        /// Value indicating if the entity can be written to
        /// </summary>
        [XmlAttribute(AttributeName = "w")]
        public bool IsWriteable { get; set; }

        /// <summary>
        /// Value indicating if the entity can be read from
        /// </summary>
        [XmlAttribute(AttributeName = "r")]
        public bool IsReadable { get; set; }
    }
}
