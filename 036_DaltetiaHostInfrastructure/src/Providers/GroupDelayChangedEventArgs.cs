/*
 * Event data carrying one group delay value, fixed at construction and read-only afterward.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupDelayChangedEventArgs
        : EventArgs
    {
        public double Delay { get; }

        public GroupDelayChangedEventArgs(double delay)
        {
            Delay = delay;
        }
    }
}
