/*
 * Code-behind for a MahApps flyout that MEF exports as a shared part, created with the injected
 * UpdatesViewModel as its data context.
 */
using MahApps.Metro.Controls;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.ViewModel;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Views
{
    /// <summary>
    /// Interaction logic for the flyout.
    /// </summary>
    [Export(typeof(UpdatesView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class UpdatesView : Flyout, IFlyoutView
    {
        [ImportingConstructor]
        public UpdatesView(UpdatesViewModel context)
        {
            this.InitializeComponent();
            this.DataContext = context;
        }

        /// <summary>
        /// Name by which this flyout is identified, taken from the shared constants.
        /// </summary>
        public string FlyoutName => FlyoutNames.UpdatesFlyout;
    }
}
