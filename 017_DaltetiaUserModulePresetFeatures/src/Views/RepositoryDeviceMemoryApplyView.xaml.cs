using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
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
