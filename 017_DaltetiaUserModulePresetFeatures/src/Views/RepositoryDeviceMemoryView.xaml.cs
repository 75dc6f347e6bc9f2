/*
 * Builds the device memory slots view and binds it to the view model supplied by the composition
 * container; no other logic runs here.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// The preset slots of the selected device memory folder.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.RepositoryDeviceMemory)]
    public sealed partial class RepositoryDeviceMemoryView : UserControl
    {
        [ImportingConstructor]
        internal RepositoryDeviceMemoryView(RepositoryDeviceMemoryViewModel context)
        {
            InitializeComponent();
            // All XAML bindings resolve against this view model.
            DataContext = context;
        }
    }
}
