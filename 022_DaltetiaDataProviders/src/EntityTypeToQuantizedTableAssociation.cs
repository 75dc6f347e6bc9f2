namespace Daltetia.Data.Providers
{
    using System;
    using System.Xml.Serialization;


    /// <summary>
    /// Represents an association between a .NET type and its specific 
    /// quantised table
    /// </summary>
    [Serializable]
    public sealed class EntityTypeToQuantizedTableAssociation
    {
        /// <summary>
        /// Gets/sets the key (link back to the resource containing the quantised collection)
        /// </summary>
        [XmlAttribute("k")]
        public int Key { get; set; }

        /// <summary>
        /// Gets/sets the entity type
        /// </summary>
        [XmlAttribute("et")]
        public string EntityType { get; set; } // Full .NET type name
    }
}
