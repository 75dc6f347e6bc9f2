/*
 * Event data carrying the entities involved in a finished synchronisation.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public sealed class SynchronizationCompletedEventArgs : EventArgs
    {
        public IEnumerable<EntityBase> Items { get; set; }
    }
}
