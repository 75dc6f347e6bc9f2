namespace Daltetia.OemModulePreset.Features.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Daltetia.OemModulePreset.Features.Module.ViewModel;

    /// <summary>Interaction logic for RepositoryView.xaml</summary>
    [Export("Oem.Repo.Folder.Levels.View")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class RepositoryView : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="RepositoryView" /> class.</summary>
        /// <param name="context">The context.</param>
        [ImportingConstructor]
        internal RepositoryView(RepositoryViewModel context)
        {
            this.InitializeComponent();
            // The view model arrives through the importing constructor. Shared creation means one
            // view and one context per container for this export name.
            this.DataContext = context;
        }
    }
}
