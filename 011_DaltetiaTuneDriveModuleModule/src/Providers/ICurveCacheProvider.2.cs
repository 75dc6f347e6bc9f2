/*
 * Declares a cache of curve view models keyed by input channel or output DSP model. It has
 * GetOrAdd overloads that each take a factory for one view model type, Remove by channel or by
 * module, and Init taking a callback that receives a BindableBase.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.TuneDriveModule.Module.ViewModel;
using System;
using Prism.Mvvm;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    interface ICurveCacheProvider
    {
        void Init(Action<BindableBase> viewModelEjected);
        CombinedOutputXoverViewModel GetOrAdd(IInputChannel channel, Func<IInputChannel, CombinedOutputXoverViewModel> factory);
        InputEqViewModel GetOrAdd(IInputChannel channel, Func<IInputChannel, InputEqViewModel> factory);
        OutputEqViewModel GetOrAdd(IOutputDspModel channel, Func<IOutputDspModel, OutputEqViewModel> factory);
        OutputXoverViewModel GetOrAdd(IOutputDspModel channel, Func<IOutputDspModel, OutputXoverViewModel> factory);
        void Remove(IOutputDspModel channel);
        void Remove(DriveModule module);
    }
}
