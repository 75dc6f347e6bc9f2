namespace Daltetia.Data.Providers
{
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;


    /// <summary>
    /// Represents an entry in an *.garsanix file that identifies an object and method combination
    /// used in conjunction with device syncing/subscribing
    /// </summary>
    [Serializable]
    [DebuggerDisplay("(Obj,Meth,Layer): ({ObjectNumber,nq}, {MethodNumber,nq})")]
    public sealed class LayerMember
    {
        /// <summary>
        /// Gets/sets the OCP1 object number
        /// </summary>
        [XmlAttribute(AttributeName = "oid")]
        public uint ObjectNumber { get; set; }

        /// <summary>
        /// Gets/sets the OCP1 object member number
        /// </summary>
        [XmlAttribute(AttributeName = "mid")]
        public uint MethodNumber { get; set; }
    }
}
