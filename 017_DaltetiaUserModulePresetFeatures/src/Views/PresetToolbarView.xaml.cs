/*
 * Builds the preset toolbar view and binds it to the shared view model that the composition
 * container supplies.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// The toolbar of the selected library preset.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.PresetToolbar)]
    public sealed partial class PresetToolbarView : UserControl
    {
        [ImportingConstructor]
        internal PresetToolbarView(PresetToolbarViewModel context)
        {
            InitializeComponent();
            // All XAML bindings resolve against this view model.
            DataContext = context;
        }
    }
}
