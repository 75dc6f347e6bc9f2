/*
 * Holds the descriptive record of a session database; the bootstrap writes one into the "info"
 * collection and keeps it on the connection.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.Session.Providers
{
    [Serializable()]
    public sealed class DbInfo
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public Guid SerialNo { get; set; }
        
        [XmlAttribute]
        public DateTime CreatedOn { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// There is no XmlAttribute here, and the internal setter means only this assembly sets it;
        /// the bootstrap fills it with the current Windows user name.
        /// </summary>
        public string CreatedBy { get; internal set; }
    }
}
