/*
 * Code-behind for a MahApps flyout that MEF exports as a shared part, constructed with an injected
 * OutputFlyoutViewModel as its data context.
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
    [Export(typeof(OutputFlyoutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OutputFlyoutView : Flyout, IFlyoutView
    {
        [ImportingConstructor]
        public OutputFlyoutView(OutputFlyoutViewModel context)
        {
            this.InitializeComponent();
            this.DataContext = context;
        }

        /// <summary>
        /// Name of this flyout, taken from the FlyoutNames constants.
        /// </summary>
        public string FlyoutName => FlyoutNames.OutputFlyout;
    }
}
