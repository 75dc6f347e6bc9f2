/*
 * Event data listing the entities of a completed synchronisation; Items has a public setter.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO {
    public sealed class SynchronizationCompletedEventArgs : EventArgs {
        public IEnumerable<EntityBase> Items { get; set; }
    }
}
