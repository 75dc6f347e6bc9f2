using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// Interaction logic for WorkspaceView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export("UserModulePreset.Workspace.View")]
    public sealed partial class WorkspaceView : UserControl
    {
        /// <summary>
        /// The container must build WorkspaceViewModel before this runs, and if it cannot, this
        /// view is not created either.
        /// </summary>
        [ImportingConstructor]
        internal WorkspaceView(WorkspaceViewModel context)
        {
            InitializeComponent();
            DataContext = context;
            // Each time the workspace is shown it starts its bootstrap view, unless the
            // repository is already open.
            Loaded += (s, e) => context.StartCommand.Execute(null);
        }
    }
}
