using System;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    public sealed class UserModuleConfigurationRepositoryInfo
    {
        public int Id { get; set; }

        [XmlIgnore]
        public Guid RepositoryId { get; set; }

        [XmlAttribute]
        public string? MachineName { get; set; }
        [XmlIgnore]
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Uses the long-date format "D": the time of day is dropped, and the date reads back as
        /// midnight. Both directions follow the current culture.
        /// </summary>
        [XmlElement]
        public string ProxyCreatedOn
        {
            get => CreatedOn.ToString("D");
            set => CreatedOn = DateTime.Parse(value);
        }

        [XmlAttribute]
        public string? CreatedBy { get; set; }
    }
}
