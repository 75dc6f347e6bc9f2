using System.ComponentModel.Composition;
using Prism.Mvvm;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    /// <summary>
    /// View model for the right title bar commands.
    /// </summary>
    [Export(typeof(RightTitlebarCommandsViewModel))]
    internal sealed class RightTitlebarCommandsViewModel : BindableBase
    {
        /// <summary>
        /// Exported under its own type so it can be imported as a data context; it holds no state.
        /// </summary>
        public RightTitlebarCommandsViewModel()
        {
        }
    }
}
