/*
 * Event data carrying an output channel's new title. It can be set only within this assembly.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public sealed class OutputChannelTitleChangedEventArgs : EventArgs
    {
        public string NewTitle { get; internal set; }
    }
}
