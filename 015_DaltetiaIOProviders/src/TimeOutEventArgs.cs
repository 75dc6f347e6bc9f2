/*
 * Event data for a time-out, holding the parsed count, the start and time-out times, and publicly
 * readable unrecognised messages. It also holds expected, received and repeated tracking-item
 * lists that only this assembly can see.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.IO.Providers
{
    public sealed class TimeOutEventArgs : EventArgs
    {
        public int ParsedCount { get; set; }
        public List<UnrecognizedMessage> UnrecognizedMessages { get; internal set; }
        public DateTime StartedOn { get; set; }
        public DateTime TimedOutOn { get; set; }

        internal List<SyncTrackingItem> Expected { get; set; }
        internal List<SyncTrackingItem> Received { get; set; }
        internal List<SyncTrackingItem> RepeatedItems { get; set; }
    }
}
