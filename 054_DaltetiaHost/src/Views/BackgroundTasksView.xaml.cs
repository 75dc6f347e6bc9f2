/*
 * Code-behind for a MahApps flyout that MEF exports with shared creation, so the container hands
 * out one instance wired to the injected BackgroundTasksViewModel.
 */
using MahApps.Metro.Controls;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.ViewModel;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Views
{
    /// <summary>
    /// Interaction logic for the flyout.
    /// </summary>
    [Export(typeof(BackgroundTasksView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class BackgroundTasksView : Flyout, IFlyoutView
    {
        [ImportingConstructor]
        public BackgroundTasksView(BackgroundTasksViewModel context)
        {
            this.InitializeComponent();
            this.DataContext = context;
        }

        /// <summary>
        /// Identifies this flyout through the shared FlyoutNames constant.
        /// </summary>
        public string FlyoutName => FlyoutNames.BackgroundTasksFlyout;
    }
}
