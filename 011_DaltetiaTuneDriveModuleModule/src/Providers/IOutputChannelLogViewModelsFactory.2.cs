/*
 * Declares a factory producing a sequence of bindable view models for one output DSP channel or a
 * whole drive module.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using System.Collections.Generic;
using Prism.Mvvm;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public interface IOutputChannelLogViewModelsFactory
    {
        IEnumerable<BindableBase> Create(IOutputDspModel channel);
        IEnumerable<BindableBase> Create(DriveModule module);
    }
}
