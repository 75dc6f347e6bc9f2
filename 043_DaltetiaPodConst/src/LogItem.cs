using System;
using System.Diagnostics.CodeAnalysis;

namespace Daltetia.PodConst
{
    /// <summary>
    /// One trace entry; setters other than DontScavenge are internal so only this library fills
    /// them in.
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// Gets or sets a value indicating whether [dont scavenge].
        /// If set to true this item will not be scavenged and dropped from
        /// the log when there are no consumers of log events.
        /// Set by code that logs exceptions.
        /// </summary>
        /// <value><c>true</c> if [dont scavenge]; otherwise, <c>false</c>.</value>
        public bool DontScavenge { get; set; }

        /// <summary>
        /// Local time from DateTime.Now when the entry was created.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public DateTime TimeStamp { get; internal set; }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public string Source { get; internal set; }
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public string Messsage { get; internal set; }
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public string MessageBody { get; internal set; }
    }
}
