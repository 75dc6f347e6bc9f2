/*
 * Contract that starts watching an input DSP model through Observe and raises Changed as its Title
 * changes.
 */
namespace Daltetia.Host.Infrastructure;

using System;
using Daltetia.Data;

public interface IInputChannelTitleObserver
{
    string Title { get; }

    event EventHandler<InputChannelTitleChangedEventArgs> Changed;

    void Observe(IInputDspModel dsp);
}
