using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// Triggers the show output flyout command for the host ribbon.
    /// </summary>
    [Export(typeof(ShowOutputViewCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ShowOutputViewCommand : ICommand
    {
        /// <summary>
        /// <see cref="IFlyoutService"/> that attaches a flyout to the host controller.
        /// </summary>
        private readonly IFlyoutService _flyoutService;

        /// <summary>
        /// The empty delegate lets the event be raised without a null check. CanExecute is
        /// constant, so nothing raises it.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate
        {
        };

        [ImportingConstructor]
        internal ShowOutputViewCommand(IFlyoutService flyoutService)
        {
            _flyoutService = flyoutService;
        }

        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// The parameter is ignored. The shared instance always opens the same output flyout.
        /// </summary>
        public void Execute(object parameter)
        {
            _flyoutService.ShowFlyout(FlyoutNames.OutputFlyout);
            return;
        }
    }
}
