using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// Confirms and follows a transfer between the library and the selected drive modules.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.RepositoryModulePresetApply)]
    public sealed partial class RepositoryModulePresetsApplyView : UserControl
    {
        [ImportingConstructor]
        internal RepositoryModulePresetsApplyView(RepositoryModulePresetsApplyViewModel context)
        {
            InitializeComponent();
            DataContext = context;
        }
    }
}
