/*
 * An empty bindable view model exported for the title bar, holding no state or commands.
 */
using System.ComponentModel.Composition;
using Prism.Mvvm;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    [Export(typeof(RightTitlebarCommandsViewModel))]
    internal sealed class RightTitlebarCommandsViewModel : BindableBase { }
}
