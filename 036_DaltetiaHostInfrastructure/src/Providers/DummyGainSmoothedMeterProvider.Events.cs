/*
 * Declares the two events through which this partial provider reports smoothed value changes and
 * peak-hold value changes.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed partial class DummyGainSmoothedMeterProvider : ISmoothedMeterLevel
    {
        public event EventHandler<SmoothedValueChangedEventArgs> Changed;
        public event EventHandler<SmoothedValueChangedEventArgs> PeakHoldChanged;
    }
}
