namespace Daltetia.OemModulePreset.Features.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Daltetia.OemModulePreset.Features.Module.ViewModel;

    /// <summary>Interaction logic for SelectedPresetModulesView.xaml</summary>
    [Export("Oem.Preset.Preset.Modules.View")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class SelectedPresetModulesView : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="SelectedPresetModulesView" /> class.</summary>
        /// <param name="context">The context.</param>
        [ImportingConstructor]
        internal SelectedPresetModulesView(PresetModulesViewModel context)
        {
            this.InitializeComponent();
            // The view model arrives through the importing constructor. Shared creation means
            // every import of this export name gets the same view and modules context.
            this.DataContext = context;
        }
    }
}
