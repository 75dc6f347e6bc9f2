using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Define a finite value range for this type of entity
    /// </summary>
    [Serializable, DebuggerDisplay("Obj:{ObjectNumber} Meth:{MethodNumber} - Garsanix (min, max): ({GarsanixLower}, {GarsanixUpper})," +
        "  Real ({RealLower}, {RealUpper})")]
    public sealed class EntityLegalRange
    {
        /// <summary>
        /// Defines both the protocol bounds and the real bounds, so values can be mapped linearly
        /// between the two ranges.
        /// </summary>
        [XmlAttribute(AttributeName = "oid")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute(AttributeName = "mid")]
        public uint MethodNumber { get; set; }

        /// <summary>
        /// Garsanix upper legal bound for an entity value
        /// </summary>
        [XmlAttribute(AttributeName = "ocUp")]
        public int GarsanixUpper { get; set; }

        /// <summary>
        /// Garsanix lower legal bound for an entity value
        /// </summary>
        [XmlAttribute(AttributeName = "ocLow")]
        public int GarsanixLower { get; set; }

        /// <summary>
        /// The representative real upper limit for this entity
        /// </summary>
        [XmlAttribute(AttributeName = "rUp")]
        public double RealUpper { get; set; }

        /// <summary>
        /// The representative real lower limit for this entity
        /// </summary>
        [XmlAttribute(AttributeName = "rLow")]
        public double RealLower { get; set; }
    }
}
