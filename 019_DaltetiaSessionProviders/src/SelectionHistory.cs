/*
 * Counts how often a virtual device entry was selected and keeps the selection times, newest
 * first.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class SelectionHistory
    {
        public int Counter { get; set; }
        public List<DateTime> TimeStamps { get; set; }
    }
}
