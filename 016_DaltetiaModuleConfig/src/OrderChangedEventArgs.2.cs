using System;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Event data carrying the items in their new order.
    /// </summary>
    public sealed class OrderChangedEventArgs
        : EventArgs
    {
        public List<NodeBase> Items 
        { 
            get; 
            internal set; 
        }
    }
}
