/*
 * Flyout that MEF creates once, with the shared AboutViewModel as its DataContext after
 * InitializeComponent, named to IFlyoutView users by FlyoutNames.AboutFlyout.
 */
using System.ComponentModel.Composition;

using MahApps.Metro.Controls;

using Daltetia.Host.Infrastructure;
using Daltetia.Host.ViewModel;

namespace Daltetia.Host.Views {

    [Export(typeof(AboutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class AboutView : Flyout, IFlyoutView {

        [ImportingConstructor]
        public AboutView(AboutViewModel context) {
            InitializeComponent();
            DataContext = context;
        }

        public string FlyoutName => FlyoutNames.AboutFlyout;
    }
}
