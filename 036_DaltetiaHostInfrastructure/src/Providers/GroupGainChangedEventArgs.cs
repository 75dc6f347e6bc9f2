/*
 * Event data carrying one group gain value, fixed at construction and read-only afterward.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupGainChangedEventArgs
        : EventArgs
    {
        public double Gain { get; }

        public GroupGainChangedEventArgs(double gain)
        {
            Gain = gain;
        }
    }
}
