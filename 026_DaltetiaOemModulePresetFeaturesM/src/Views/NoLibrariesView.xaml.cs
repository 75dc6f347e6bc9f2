namespace Daltetia.OemModulePreset.Features.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Daltetia.OemModulePreset.Features.Module.ViewModel;

    /// <summary>
    /// Shown in the workspace while the signed-in OEM account has no master library.
    /// </summary>
    [Export(ViewNames.NoLibrariesFound)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class NoLibrariesView : UserControl
    {
        [ImportingConstructor]
        internal NoLibrariesView(NoLibrariesConfigureViewModel context)
        {
            this.InitializeComponent();
            this.DataContext = context;
        }
    }
}
