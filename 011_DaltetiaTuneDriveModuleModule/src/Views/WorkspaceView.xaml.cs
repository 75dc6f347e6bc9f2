using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Views
{
    /// <summary>
    /// The tune workspace ("Tune.Module.Workspace"): toolbar, selected channel strip and graphing
    /// area. Loading it starts the workspace view model.
    /// </summary>
    [Export(ViewNames.Workspace)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class WorkspaceView : UserControl
    {
        [ImportingConstructor]
        internal WorkspaceView(WorkspaceViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            Loaded += (s, e) =>
            {
                if (vm.StartCommand.CanExecute(null)) vm.StartCommand.Execute(null);
            };
        }
    }
}
