/*
 * Exports the XOver graphing control to MEF under a string contract, built once and bound to the
 * injected view model.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// Interaction logic for XOverView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export("user.Preset.XOver.Graphing.View")]
    public sealed partial class XOverView : UserControl
    {
        [ImportingConstructor]
        internal XOverView(SelectedXoverViewModel context)
        {
            InitializeComponent();
            // XAML bindings read from this view model unless they name another source.
            DataContext = context;
        }
    }
}
