/*
 * Partial interface declaring events for a smoothed meter value change and a peak-hold change.
 */
namespace Daltetia.Host.Infrastructure;

using System;

public partial interface ISmoothedMeterLevel
{
    event EventHandler<SmoothedValueChangedEventArgs> Changed;
    event EventHandler<SmoothedValueChangedEventArgs> PeakHoldChanged;
}
