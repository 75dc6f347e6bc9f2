/*
 * A MEF-exported user control, created once and shared under a contract name, that takes the
 * explorer view model from the container and uses it as its binding source.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

namespace Daltetia.TuneDriveModules.Explorer.Module.Views
{
    /// <summary>
    /// ExplorerFloatingCommandsView.xaml の相互作用ロジック
    /// </summary>
    [Export("Tune.Modules.Explorer.Floating.Commands")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ExplorerFloatingCommandsView : UserControl
    {
        [ImportingConstructor]
        internal ExplorerFloatingCommandsView(ExplorerViewModel vm)
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this injected view model.
            DataContext = vm;
        }
    }
}
