/*
 * Pairs a 64-bit time index with the event data of a message.
 */
using System;

namespace Daltetia.IO.Providers
{
    public sealed class UnrecognizedMessage
    {
        public Int64 TimeIndex { get; set; }
        public EventArgs Message { get; set; }
    }
}
