/*
 * Declares an empty bindable view model with no members beyond BindableBase.
 */
using Prism.Mvvm;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    public sealed class GroupColorPickerViewModel : BindableBase {}
}
