/*
 * Exports the repository view to MEF under a string contract; the container builds it once and
 * passes in its view model.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// Interaction logic for RepositoryView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export("user.Repo.Folder.Levels.View")]
    public sealed partial class RepositoryView : UserControl
    {
        [ImportingConstructor]
        internal RepositoryView(RepositoryViewModel context)
        {
            InitializeComponent();
            // XAML bindings without an explicit source resolve against this object.
            DataContext = context;
        }
    }
}
