/*
 * Exports the repository toolbar to MEF under a string contract as one shared control, whose
 * bindings read from the view model the container injects.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// Interaction logic for RepositoryToolbarView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export("user.Repo.Preset.Toolbar.View")]
    public sealed partial class RepositoryToolbarView : UserControl
    {
        [ImportingConstructor]
        internal RepositoryToolbarView(RepositoryToolbarViewModel context)
        {
            InitializeComponent();
            // Every XAML binding without its own source inherits this view model.
            DataContext = context;
        }
    }
}
