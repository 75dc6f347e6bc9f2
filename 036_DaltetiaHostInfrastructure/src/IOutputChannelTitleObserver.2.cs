/*
 * Counterpart of the input title observer for outputs, except that Observe also takes a component
 * name resolver alongside the output DSP model.
 */
namespace Daltetia.Host.Infrastructure;

using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;

public interface IOutputChannelTitleObserver
{
    string Title { get; }

    event EventHandler<OutputChannelTitleChangedEventArgs> Changed;

    void Observe(IOutputDspModel dsp, ComponentNameResolverProvider componentNameResolverProvider);
}
