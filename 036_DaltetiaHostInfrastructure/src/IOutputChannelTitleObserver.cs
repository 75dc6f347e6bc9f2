/*
 * Output-channel title contract: Observe takes the DSP model together with a
 * ComponentNameResolverProvider, Title exposes the text, and Changed reports updates with
 * output-channel title arguments.
 */
using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Host.Infrastructure;

public interface IOutputChannelTitleObserver {
    string Title { get; }
    event EventHandler<OutputChannelTitleChangedEventArgs> Changed;
    void Observe(IOutputDspModel dsp, ComponentNameResolverProvider componentNameResolverProvider);
}
