/*
 * Code-behind for a MahApps flyout that MEF exports as one shared instance, built with its
 * AboutViewModel injected.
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
    [Export(typeof(AboutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class AboutView : Flyout, IFlyoutView
    {
        [ImportingConstructor]
        public AboutView(AboutViewModel context)
        {
            // Builds the XAML tree first, so its bindings then resolve against the view model set
            // below.
            this.InitializeComponent();
            this.DataContext = context;
        }

        public string FlyoutName => FlyoutNames.AboutFlyout;
    }
}
