/*
 * MEF-exported WPF view that binds to the injected explorer view model and runs its start command
 * on the first Loaded event.
 */
namespace Daltetia.ModulePreset.Explorer.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;

    using Prism.Regions;

    using Daltetia.ModulePreset.Explorer.Module.ViewModel;

    [Export("ModulePreset.Explorer.View")]
    public partial class ExplorerView : UserControl
    {
        [ImportingConstructor]
        internal ExplorerView(ExplorerViewModel vm, IRegionManager regionManager)
        {
            this.InitializeComponent();

            this.DataContext = vm;

            // The devices are loaded once, when the view is first shown.
            RoutedEventHandler start = null;
            // The handler is first declared as null so the lambda can refer to itself and
            // unsubscribe, which keeps a later reload from starting the command again.
            start = (s, e) =>
            {
                this.Loaded -= start;
                vm.StartCommand.Execute(null);
            };
            this.Loaded += start;
        }
    }
}
