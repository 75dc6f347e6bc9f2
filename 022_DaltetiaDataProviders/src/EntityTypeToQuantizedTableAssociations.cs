/*
 * The root of the type-to-table resource; the provider constructors turn each commonassoc element
 * into a type lookup entry.
 */
namespace Daltetia.Data.Providers
{
    using System;
    using System.Xml.Serialization;


    [Serializable]
    public sealed class EntityTypeToQuantizedTableAssociations
    {
        [XmlElement("commonassoc")]
        public EntityTypeToQuantizedTableAssociation[] CommonAssociations { get; set; }
    }
}
