/*
 * Carries a new input channel title; only this assembly sets it.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public sealed class InputChannelTitleChangedEventArgs : EventArgs
    {
        public string NewTitle { get; internal set; }
    }
}
