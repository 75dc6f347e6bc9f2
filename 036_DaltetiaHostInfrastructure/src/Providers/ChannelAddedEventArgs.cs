/*
 * Event data carrying the added input channel, which only this assembly can set.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class ChannelAddedEventArgs : EventArgs
    {
        public IInputChannel Channel { get; internal set; }
    }
}
