/*
 * Two bindable flags for a "no modules" view. SetProperty raises PropertyChanged only when a value
 * changes, and the MEF export lets the view model be imported by its type.
 */
using System.ComponentModel.Composition;
using Prism.Mvvm;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

[Export(typeof(NoModulesViewModel))]
internal sealed class NoModulesViewModel : BindableBase
{
    private bool _noDevicesFound;
    private bool _noModuleConfigured;

    public bool NoDevicesFound
    {
        get => _noDevicesFound;
        set => SetProperty(ref _noDevicesFound, value);
    }

    public bool NoModuleConfigured
    {
        get => _noModuleConfigured;
        set => SetProperty(ref _noModuleConfigured, value);
    }
}
