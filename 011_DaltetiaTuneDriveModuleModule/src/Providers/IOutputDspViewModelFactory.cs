/*
 * Creates an output DSP channel view model from a model and an OEM identifier string.
 */
using System.Diagnostics.CodeAnalysis;
using Daltetia.TuneDriveModule.Module.ViewModel;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    internal interface IOutputDspViewModelFactory
    {
        OutputDspChannelViewModelBase Create(IOutputDspModel model, string oemId);
    }
}
