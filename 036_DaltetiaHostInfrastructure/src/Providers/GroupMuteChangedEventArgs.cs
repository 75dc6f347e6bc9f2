/*
 * Event data carrying one group mute flag, fixed at construction and read-only afterward.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupMuteChangedEventArgs
        : EventArgs
    {
        public bool IsMuted { get; }

        public GroupMuteChangedEventArgs(bool isMuted)
        {
            IsMuted = isMuted;
        }
    }
}
