using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// The layer number, and a list of members associated with that layer
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Layer: {LayerNumber} {LayerMembers.Count} item(s)")]
    public sealed class Layer
    {
        /// <summary>
        /// The list is created up front so that a layer with no item elements still has an empty
        /// list rather than null.
        /// </summary>
        public Layer()
        {
            LayerMembers = new List<LayerMember>();
        }
    
        [XmlAttribute(AttributeName = "layer")]
        public int LayerNumber { get; set; }

        /// <summary>
        /// Each item element becomes one member.
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<LayerMember> LayerMembers { get; set; }

    }
}
