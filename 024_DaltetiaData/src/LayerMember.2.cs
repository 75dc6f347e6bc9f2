using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Associates a layer number with an Garsanix object and method number;
    /// </summary>
    [Serializable]
    [DebuggerDisplay("(Obj,Meth,Layer): ({ObjectNumber,nq}, {MethodNumber,nq}, {LayerNumber,nq})")]
    public sealed class LayerMember
    {
        /// <summary>
        /// The layer number
        /// </summary>
        [XmlIgnore]
        public uint LayerNumber { get; set; }

        /// <summary>
        /// The Garsanix Object id
        /// </summary>
        [XmlAttribute(AttributeName = "oid")]
        public uint ObjectNumber { get; set; }

        /// <summary>
        /// The Garsanix Method id
        /// </summary>
        [XmlAttribute(AttributeName = "mid")]
        public uint MethodNumber { get; set; }
    }
}
