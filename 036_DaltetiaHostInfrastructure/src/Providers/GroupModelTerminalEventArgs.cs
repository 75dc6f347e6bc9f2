/*
 * Immutable event payloads, each holding one value fixed at construction; the group model raises
 * them after a store change, passing gain and delay already converted to units and the mute flag
 * as is.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupDelayChangedEventArgs : EventArgs
    {
        public GroupDelayChangedEventArgs(double delay) => Delay = delay;
        public double Delay { get; }
    }

    public sealed class GroupGainChangedEventArgs : EventArgs
    {
        public GroupGainChangedEventArgs(double gain) => Gain = gain;
        public double Gain { get; }
    }

    public sealed class GroupMuteChangedEventArgs : EventArgs
    {
        public GroupMuteChangedEventArgs(bool isMuted) => IsMuted = isMuted;
        public bool IsMuted { get; }
    }
}
