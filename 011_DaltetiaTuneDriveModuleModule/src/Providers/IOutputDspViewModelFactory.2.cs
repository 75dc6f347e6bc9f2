/*
 * Declares a factory creating an output DSP channel view model from a model and an OEM id string.
 */
using Daltetia.Data;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    interface IOutputDspViewModelFactory
    {
        OutputDspChannelViewModelBase Create(IOutputDspModel model, string oemId);
    }
}
