/*
 * Code-behind for a MahApps flyout that MEF exports once per container and constructs with the
 * GarsanixInspectorFlyoutViewModel as its data context.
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
    [Export(typeof(GarsanixInspectorFlyoutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class GarsanixInspectorFlyoutView : Flyout, IFlyoutView
    {
        [ImportingConstructor]
        public GarsanixInspectorFlyoutView(GarsanixInspectorFlyoutViewModel context)
        {
            this.InitializeComponent();
            // Assigned after InitializeComponent, so every binding in the loaded XAML reads from
            // this view model.
            this.DataContext = context;
        }

        public string FlyoutName => FlyoutNames.GarsanixInspectorFlyout;
    }
}
