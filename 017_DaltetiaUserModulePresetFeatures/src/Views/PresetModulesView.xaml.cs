using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// The selected library preset, ready to be loaded to the selected drive modules.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.PresetModules)]
    public sealed partial class PresetModulesView : UserControl
    {
        [ImportingConstructor]
        internal PresetModulesView(PresetModulesViewModel context)
        {
            InitializeComponent();
            DataContext = context;
        }
    }
}
