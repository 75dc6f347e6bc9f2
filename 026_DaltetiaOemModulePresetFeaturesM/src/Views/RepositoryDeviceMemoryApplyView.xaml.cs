using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Views
{
    /// <summary>
    /// Confirms and follows a transfer between the library and the selected devices' memory.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.RepositoryDeviceMemoryApply)]
    public sealed partial class RepositoryDeviceMemoryApplyView : UserControl
    {
        [ImportingConstructor]
        internal RepositoryDeviceMemoryApplyView(RepositoryDeviceMemoryApplyViewModel context)
        {
            InitializeComponent();
            DataContext = context;
        }
    }
}
