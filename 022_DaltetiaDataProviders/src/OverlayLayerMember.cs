using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    /// <summary>This type exists for under the hood XML serialization and deserialization only.</summary>
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerDisplay("(Obj,Meth): ({ObjectNumber,nq}, {MethodNumber,nq})")]
    public sealed class OverlayLayerMember
    {
        /// <summary>
        /// The short attribute names oid and mid must match the XML in the resources. Renaming them
        /// stops these values from being read.
        /// </summary>
        [XmlAttribute(AttributeName = "oid")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute(AttributeName = "mid")]
        public uint MethodNumber { get; set; }
    }
}
