using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// Shown instead of the library workspace while no user library exists.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.NoLibrariesFound)]
    public sealed partial class NoLibrariesView : UserControl
    {
        [ImportingConstructor]
        internal NoLibrariesView(NoLibrariesConfigureViewModel context)
        {
            InitializeComponent();
            DataContext = context;
        }
    }
}
