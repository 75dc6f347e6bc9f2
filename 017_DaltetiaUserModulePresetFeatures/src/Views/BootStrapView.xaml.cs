using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    /// <summary>
    /// The library workspace: its regions hold the library views. Showing it starts the bootstrap.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(ViewNames.BootStrap)]
    public sealed partial class BootStrapView : UserControl
    {
        [ImportingConstructor]
        internal BootStrapView(BootStrapViewModel context)
        {
            InitializeComponent();
            DataContext = context;
            Loaded += (s, e) => context.StartCommand.Execute(null);
        }
    }
}
