using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// The selected drive modules, ready to be saved to the library.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.ModulesPresets)]
    public sealed partial class ModulesPresetsView : UserControl
    {
        [ImportingConstructor]
        internal ModulesPresetsView(SelectedModulePresetsViewModel context)
        {
            InitializeComponent();
            DataContext = context;
        }
    }
}
