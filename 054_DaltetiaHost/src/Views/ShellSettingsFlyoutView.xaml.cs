/*
 * Flyout that MEF creates once, binding the imported ShellSettingsFlyoutViewModel as its
 * DataContext after InitializeComponent loads the XAML, and identified by
 * FlyoutNames.ShellSettingsFlyout.
 */
using System.Windows;

using System.ComponentModel.Composition;

using MahApps.Metro.Controls;

using Daltetia.Host.Infrastructure;
using Daltetia.Host.ViewModel;

namespace Daltetia.Host.Views {
    [Export(typeof(ShellSettingsFlyoutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ShellSettingsFlyoutView : Flyout, IFlyoutView {

        [ImportingConstructor]
        public ShellSettingsFlyoutView(ShellSettingsFlyoutViewModel context) {
            InitializeComponent();
            DataContext = context;
        }

        public string FlyoutName => FlyoutNames.ShellSettingsFlyout;

    }
}
