/*
 * Contract that observes an input DSP model through Observe, exposes its Title, and raises Changed
 * with title-change arguments.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure;

public interface IInputChannelTitleObserver {
    string Title { get; }
    event EventHandler<InputChannelTitleChangedEventArgs> Changed;
    void Observe(IInputDspModel dsp);
}
