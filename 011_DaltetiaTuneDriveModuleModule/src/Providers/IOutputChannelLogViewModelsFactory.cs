/*
 * Creates a sequence of Prism bindable view models, either for a whole DriveModule or for one
 * output DSP channel.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using System.Collections.Generic;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public interface IOutputChannelLogViewModelsFactory
    {
        IEnumerable<Prism.Mvvm.BindableBase> Create(DriveModule module);
        IEnumerable<Prism.Mvvm.BindableBase> Create(IOutputDspModel channel);
    }
}
