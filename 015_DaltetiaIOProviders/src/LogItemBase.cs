/*
 * Time stamp and index shared by log entry types, with internal setters.
 */
using System;

namespace Daltetia.IO.Providers
{
    public abstract class LogItemBase
    {
        public DateTime TimeStamp { get; internal set; }
        public long Index { get; internal set; }
    }
}
