using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Views
{
    /// <summary>
    /// The tune toolbar ("Tune.Module.Toolbar"): channel buttons, channel name and chart
    /// category buttons.
    /// </summary>
    [Export(ViewNames.Toolbar)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ToolbarView : UserControl
    {
        [ImportingConstructor]
        internal ToolbarView(ToolbarViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
