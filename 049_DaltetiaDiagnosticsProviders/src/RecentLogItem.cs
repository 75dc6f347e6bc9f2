/*
 * A log record shaped and serialised like LogItem, with an extra LogItemId field; it reuses
 * LogItem.MaxLen for its DebugDetails preview, which is left out of XML and LiteDB storage.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using LiteDB;

namespace Daltetia.Diagnostics.Providers
{
    [Serializable]
    [DebuggerDisplay("{Timestamp} {Severity} [{Title}] {DebugDetails}")]
    public sealed class RecentLogItem
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public int LogItemId { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public DateTime Timestamp { get; set; }

        [XmlAttribute]
        public LogItemSeverity Severity { get; set; }

        public string Details { get; set; }

        [XmlIgnore]
        [BsonIgnore]
        public string DebugDetails
        {
            get
            {
                // Returns at most LogItem.MaxLen (500) leading characters of Details; shorter text
                // comes back whole, and a null Details throws.
                return Details.Substring(0, Details.Length < LogItem.MaxLen ? Details.Length : LogItem.MaxLen);
            }
        }

        [XmlAttribute]
        public bool IsBigMessage { get; internal set; }
    }
}
