/*
 * Caches EQ and crossover view models per input channel or output DSP model, building a missing
 * entry through the supplied factory. Init takes a callback that receives ejected view models. The
 * two Remove overloads drop entries for one output channel or for a whole DriveModule.
 */
using System;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    internal interface ICurveCacheProvider
    {
        CombinedOutputXoverViewModel GetOrAdd(IInputChannel channel, Func<IInputChannel, CombinedOutputXoverViewModel> factory);

        InputEqViewModel GetOrAdd(IInputChannel channel, Func<IInputChannel, InputEqViewModel> factory);

        OutputEqViewModel GetOrAdd(IOutputDspModel channel, Func<IOutputDspModel, OutputEqViewModel> factory);

        OutputXoverViewModel GetOrAdd(IOutputDspModel channel, Func<IOutputDspModel, OutputXoverViewModel> factory);

        void Init(Action<BindableBase> viewModelEjected);

        void Remove(IOutputDspModel channel);

        void Remove(DriveModule module);
    }
}
