using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Views
{
    /// <summary>
    /// Tune commands of the shell's menu bar ("Tune.MenuBar.Canvas.Commands"): copy and paste of
    /// a channel's EQ and the graph shown for several selected outputs.
    /// </summary>
    [Export(ViewNames.MenuBarCanvasCommands)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MenuBarCanvasCommandsView : UserControl
    {
        [ImportingConstructor]
        internal MenuBarCanvasCommandsView(EqViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
