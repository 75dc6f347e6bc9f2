/*
 * Shared MEF export for the right-hand title bar, with no members beyond BindableBase.
 */
using System.ComponentModel.Composition;

using Prism.Mvvm;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(RightTitlebarCommandsViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RightTitlebarCommandsViewModel : BindableBase
    {
    }
}
