/*
 * Carries the restored input channel to event handlers; only this assembly can set it.
 */
using Daltetia.Data;
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class ChannelRestoredEventArgs : EventArgs
    {
        public IInputChannel Channel { get; internal set; }
    }
}
