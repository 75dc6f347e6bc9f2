namespace Daltetia.OemModulePreset.Features.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Daltetia.OemModulePreset.Features.Module.ViewModel;

    /// <summary>Interaction logic for WorkspaceView.xaml</summary>
    [Export("OemModulePreset.Workspace.View")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class WorkspaceView : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="WorkspaceView" /> class.</summary>
        /// <param name="context">The context.</param>
        [ImportingConstructor]
        internal WorkspaceView(WorkspaceViewModel context)
        {
            this.InitializeComponent();
            // The view model arrives through the importing constructor. Shared creation means one
            // workspace view and one context per container for this export name.
            this.DataContext = context;
            // The workspace starts each time it is shown.
            this.Loaded += (sender, e) => context.StartCommand.Execute(null);
        }
    }
}
