/*
 * Event data carrying the input channel that a group removed.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class ChannelRemovedEventArgs : EventArgs
    {
        public IInputChannel Channel { get; internal set; }
    }
}
