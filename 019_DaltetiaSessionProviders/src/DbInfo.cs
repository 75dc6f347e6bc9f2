/*
 * Describes a session database and is stored as a record in its info collection. The serial
 * number, creation time, creator and names are filled in when the file is first created.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.Session.Providers
{
    [Serializable]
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
        public string CreatedBy { get; internal set; }
    }
}
