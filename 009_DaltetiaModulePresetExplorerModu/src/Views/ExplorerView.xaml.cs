namespace Daltetia.ModulePreset.Explorer.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Prism.Regions;

    using Daltetia.ModulePreset.Explorer.Module.ViewModel;

    [Export("ModulePreset.Explorer.View")]
    public partial class ExplorerView : UserControl
    {
        /// <summary>
        /// MEF builds the view and supplies the view model through this constructor.
        /// </summary>
        [ImportingConstructor]
        internal ExplorerView(ExplorerViewModel vm, IRegionManager regionManager)
        {
            // Loads the XAML before the data context is set, so its bindings resolve against the
            // view model.
            this.InitializeComponent();

            this.DataContext = vm;
        }
    }
}
