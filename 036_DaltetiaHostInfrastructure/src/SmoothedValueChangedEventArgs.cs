/*
 * Event data carrying a single double value, set only within this assembly.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public class SmoothedValueChangedEventArgs : EventArgs
    {
        public Double Value { get; internal set; }
    }
}
