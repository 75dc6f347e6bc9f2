/*
 * Flyout that MEF creates once, taking the imported GarsanixInspectorFlyoutViewModel as its
 * DataContext after InitializeComponent, and naming itself through
 * FlyoutNames.GarsanixInspectorFlyout.
 */
using System.ComponentModel.Composition;

using MahApps.Metro.Controls;

using Daltetia.Host.Infrastructure;
using Daltetia.Host.ViewModel;

namespace Daltetia.Host.Views {

    [Export(typeof(GarsanixInspectorFlyoutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class GarsanixInspectorFlyoutView : Flyout,  IFlyoutView {

        [ImportingConstructor]
        public GarsanixInspectorFlyoutView(GarsanixInspectorFlyoutViewModel context) {
            InitializeComponent();
            DataContext = context;
        }

        public string FlyoutName => FlyoutNames.GarsanixInspectorFlyout;

    }
}
