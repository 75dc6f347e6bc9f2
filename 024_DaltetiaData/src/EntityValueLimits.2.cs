using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Groups the legal ranges for one model and interface. EntityRanges is null when there are no
    /// range elements.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
    public sealed class EntityValueLimits
    {
        /// <summary>
        /// Interface number of the device that is associated with this collection of entity properties
        /// </summary>
        [XmlAttribute]
        public int InterfaceNumber { get; set; }

        /// <summary>
        /// Model number of the device that is associated with this collection of entity properties
        /// </summary>
        [XmlAttribute]
        public int ModelNumber { get; set; }

        /// <summary>
        /// A list of properties for a given entity type
        /// </summary>
        [XmlElement(ElementName = "range")]
        public List<EntityLegalRange> EntityRanges { get; set; }
    }
}
