/*
 * Toolbar user control whose content is defined entirely in its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Daltetia.Host.Views {
    public sealed partial class ToolbarView : UserControl {
        public ToolbarView() {
            InitializeComponent();
        }
    }
}
