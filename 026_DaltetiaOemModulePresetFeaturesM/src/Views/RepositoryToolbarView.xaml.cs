namespace Daltetia.OemModulePreset.Features.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Daltetia.OemModulePreset.Features.Module.ViewModel;

    /// <summary>
    ///   Interaction logic for RepositoryToolbarView.xaml
    /// </summary>
    [Export("Oem.Repo.Preset.Toolbar.View")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class RepositoryToolbarView : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="RepositoryToolbarView" /> class.</summary>
        /// <param name="context">The context.</param>
        [ImportingConstructor]
        internal RepositoryToolbarView(RepositoryToolbarViewModel context)
        {
            this.InitializeComponent();
            // The view model arrives through the importing constructor. Shared creation means
            // every import of this export name gets the same view and toolbar context.
            this.DataContext = context;
        }
    }
}
