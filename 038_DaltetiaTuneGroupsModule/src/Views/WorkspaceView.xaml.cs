using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.Tune.Groups.Module.ViewModel;

namespace Daltetia.Tune.Groups.Module.Views
{
    /// <summary>
    /// The groups workspace that the shell navigates the group detail region to.
    /// </summary>
    [Export("Tune.Groups.Workspace")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class WorkspaceView : UserControl
    {
        [ImportingConstructor]
        internal WorkspaceView(WorkspaceViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
