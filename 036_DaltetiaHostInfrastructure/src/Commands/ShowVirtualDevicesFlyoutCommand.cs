/*
 * Command that asks the injected flyout service to show the virtual-devices selector flyout. It is
 * always executable and ignores its parameter. MEF builds it through the importing constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// Shared means every importer receives the same single instance.
    /// </summary>
    [Export(typeof(ShowVirtualDevicesFlyoutCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ShowVirtualDevicesFlyoutCommand : ICommand
    {
        #region Implementation
        private readonly IFlyoutService _flyoutService;
        #endregion

        #region Interfaces

        #region
        public event EventHandler CanExecuteChanged = new EventHandler((a, b) => { });
        #endregion

        /// <summary>
        /// MEF supplies the IFlyoutService; the constructor is internal, so other assemblies cannot
        /// create the command directly.
        /// </summary>
        [ImportingConstructor]
        internal ShowVirtualDevicesFlyoutCommand(IFlyoutService flyoutService)
        {
            _flyoutService = flyoutService;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _flyoutService.ShowFlyout(FlyoutNames.VirtualDevicesSelectorFlyout);
        }
        #endregion
    }
}
