/*
 * A persisted log record whose properties serialise as XML attributes, except Details, which
 * becomes an element; DebugDetails is a computed preview left out of both XML and the LiteDB
 * document.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using LiteDB;

namespace Daltetia.Diagnostics.Providers
{
    [Serializable]
    [DebuggerDisplay("{Timestamp} {Severity} [{Title}] {DebugDetails}")]
    public sealed class LogItem
    {
        public const int MaxLen = 500;

        [XmlAttribute]
        public int Id{ get; set; }

        [XmlAttribute]
        public string Title{ get; set; }

        [XmlAttribute]
        public DateTime Timestamp{ get; set; }

        [XmlAttribute]
        public LogItemSeverity Severity{ get; set; }

        public string Details{ get; set; }

        [XmlIgnore]
        [BsonIgnore]
        public string DebugDetails
        {
            get
            {
                // Cuts Details to at most MaxLen characters, e.g. 800 characters give the first
                // 500; a null Details throws here.
                return Details.Substring(0, Details.Length < MaxLen ? Details.Length : MaxLen);
            }
        }

        [XmlAttribute]
        public bool IsBigMessage { get; internal set; }
    }
}
