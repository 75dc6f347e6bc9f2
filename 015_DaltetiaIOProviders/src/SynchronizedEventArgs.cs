/*
 * Event data holding the parsed and received counts, the start and completion times, and a list of
 * repeated tracking items that only this assembly can see.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.IO.Providers
{
    [DebuggerDisplay("Expected Received: {ReceivedCount} item(s), Parsed: {ParsedCount} item(s)")]
    public sealed class SynchronizedEventArgs : EventArgs
    {
        public int ParsedCount { get; set; }
        public DateTime StartedOn { get; set; }
        public DateTime CompletedOn { get; set; }
        /// <summary>
        /// Unlike ParsedCount, this can be set only from inside this assembly.
        /// </summary>
        public int ReceivedCount { get; internal set; }

        internal List<SyncTrackingItem> RepeatedItems { get; set; }
    }
}
