namespace Daltetia.OemModulePreset.Features.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    using Daltetia.OemModulePreset.Features.Module.ViewModel;

    /// <summary>Interaction logic for XOverView.xaml</summary>
    [Export("Oem.Preset.XOver.Graphing.View")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class XOverView : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="XOverView" /> class.</summary>
        /// <param name="context">The context.</param>
        [ImportingConstructor]
        internal XOverView(SelectedXoverViewModel context)
        {
            this.InitializeComponent();
            // The view model arrives through the importing constructor. Shared creation means one
            // view and one context per container for this export name.
            this.DataContext = context;
        }
    }
}
