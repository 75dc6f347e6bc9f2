using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// XML-mapped set of read/write/volatile flags for one model and interface pair. Properties
    /// stays null when the element has no prop children.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
    public sealed class DeviceEntityProperties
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
        [XmlElement(ElementName = "prop")]
        public List<DeviceEntityProperty> Properties { get; set; }
    }
}
