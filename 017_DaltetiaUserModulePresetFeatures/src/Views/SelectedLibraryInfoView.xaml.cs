/*
 * Exports the library info control to MEF under a string contract, with its view model injected.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// Interaction logic for SelectedLibraryInfoViewModel.xaml
    /// </summary>
    [Export("user.Preset.Library.View")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SelectedLibraryInfoView : UserControl
    {
        /// <summary>
        /// Shared policy means the container calls this once and every importer of the contract
        /// gets the same instance.
        /// </summary>
        [ImportingConstructor]
        internal SelectedLibraryInfoView(SelectedLibraryInfoViewModel context)
        {
            InitializeComponent();
            DataContext = context;
        }
    }
}
