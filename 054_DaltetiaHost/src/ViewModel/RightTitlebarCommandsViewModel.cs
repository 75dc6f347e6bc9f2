/*
 * Exported as one shared bindable instance; it has no members besides an empty constructor.
 */
using Prism.Mvvm;
using System.ComponentModel.Composition;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(RightTitlebarCommandsViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RightTitlebarCommandsViewModel : BindableBase
    {
        public RightTitlebarCommandsViewModel()
        {
        }
    }
}
