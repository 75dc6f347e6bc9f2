/*
 * Flyout that MEF creates once, binding the imported OutputFlyoutViewModel as DataContext after
 * InitializeComponent builds its XAML, identified by FlyoutNames.OutputFlyout.
 */
using System.Windows;

using System.ComponentModel.Composition;

using MahApps.Metro.Controls;

using Daltetia.Host.Infrastructure;
using Daltetia.Host.ViewModel;

namespace Daltetia.Host.Views {
    [Export(typeof(OutputFlyoutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OutputFlyoutView : Flyout, IFlyoutView {

        [ImportingConstructor]
        public OutputFlyoutView(OutputFlyoutViewModel context) {
            InitializeComponent();
            DataContext = context;
        }

        public string FlyoutName => FlyoutNames.OutputFlyout;
    }
}
