using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.FullMode.Module.ViewModels;

namespace Daltetia.FullMode.Module.Views
{
    /// <summary>
    /// The full-mode service screen, reached by the shell's navigation of the full-mode region to
    /// "FullModeView".
    /// </summary>
    [Export("FullModeView")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class FullModeView : UserControl
    {
        [ImportingConstructor]
        public FullModeView(FullModeViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            // The device list is read again each time the screen is shown.
            Loaded += (s, e) => vm.Refresh();
        }
    }
}
