/*
 * Shared StackPanel exported through MEF whose content comes entirely from its XAML, loaded by
 * InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Daltetia.Host.Views {
    [Export(typeof(ShellRightTitlebarCommandsView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ShellRightTitlebarCommandsView : StackPanel {
        public ShellRightTitlebarCommandsView() {
            InitializeComponent();
        }
    }
}
