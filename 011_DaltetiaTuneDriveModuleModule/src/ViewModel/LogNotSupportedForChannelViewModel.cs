/*
 * Shared view model whose InitCommand empties the shared DeviceLogChartControllerCollection, and
 * which exposes an OEM model name set from inside the assembly.
 */
using Prism.Commands;
using Prism.Mvvm;

using System.ComponentModel.Composition;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LogNotSupportedForChannelViewModel
        : BindableBase
    {
        #region Binding Props

        public string OemModelName { get; internal set; }

        #endregion

        #region Export Props

        [ImportingConstructor]
        public LogNotSupportedForChannelViewModel(DeviceLogChartControllerCollection configs)
        {
            // The lambda captures the one shared collection, so every other importer sees it
            // emptied too.
            InitCommand = new DelegateCommand(() => configs.Clear());
        }
        #endregion

        public DelegateCommand InitCommand { get; }
    }
}
