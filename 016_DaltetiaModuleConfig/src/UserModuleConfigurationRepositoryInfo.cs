using System;
using System.Globalization;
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
        /// Written in the round-trip format "o", independent of the culture, so the time of day is
        /// kept. A value in the older long-date form "D" still reads, in the current culture.
        /// </summary>
        [XmlElement]
        public string ProxyCreatedOn
        {
            get => CreatedOn.ToString("o", CultureInfo.InvariantCulture);
            set => CreatedOn = DateTime.TryParseExact(value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var createdOn) ? createdOn : DateTime.Parse(value);
        }

        [XmlAttribute]
        public string? CreatedBy { get; set; }
    }
}
