namespace Daltetia.Data.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using global::Daltetia.Diagnostics;


    /// <summary>
    /// Lightweight public model representation of an Device sync request
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Model: {DeviceModelNumber},  Interface: {DeviceInterfaceNumber}")]
    public sealed class DeviceSyncRequest
    {
        /// <summary>
        /// Gets/sets the Device's model number
        /// </summary>
        [XmlAttribute]
        public int DeviceModelNumber { get; set; }

        /// <summary>
        /// Gets/sets the Device's interface number
        /// </summary>
        [XmlAttribute]
        public int DeviceInterfaceNumber { get; set; }

        /// <summary>
        /// Gets/sets the layer members (OCP1 object notifications)
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<LayerMember> LayerMembers { get; set; }

        /// <summary>
        /// Gets/sets the periodics, otherwise understood as soft-polling requests
        /// </summary>
        [XmlElement(ElementName = "periodic")]
        public List<PeriodicAssignment> Periodics { get; set; }
    }
}
