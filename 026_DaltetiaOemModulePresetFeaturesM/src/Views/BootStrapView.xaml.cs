namespace Daltetia.OemModulePreset.Features.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Daltetia.OemModulePreset.Features.Module.ViewModel;

    /// <summary>
    /// Shown in the workspace while it starts; navigating here lets the view model bring the
    /// workspace up.
    /// </summary>
    [Export(ViewNames.BootStrap)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class BootStrapView : UserControl
    {
        [ImportingConstructor]
        internal BootStrapView(BootStrapViewModel context)
        {
            this.InitializeComponent();
            this.DataContext = context;
        }
    }
}
