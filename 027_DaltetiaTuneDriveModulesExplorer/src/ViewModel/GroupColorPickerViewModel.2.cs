/*
 * An empty Prism bindable view model with only a parameterless constructor and no state.
 */
using Daltetia.Branding;
using Prism.Mvvm;
using System.Windows;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    public sealed class GroupColorPickerViewModel : BindableBase
    {
        public GroupColorPickerViewModel()
        {

        }
    }
}
