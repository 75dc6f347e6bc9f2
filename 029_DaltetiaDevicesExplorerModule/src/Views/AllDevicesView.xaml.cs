namespace Daltetia.Devices.Explorer.Module.Views
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Daltetia.Devices.Explorer.Module.Commands;
    using Daltetia.Devices.Explorer.Module.ViewModel;

    /// <summary>
    /// The devices list, reached by the shell's navigation of the devices explorer region to
    /// "AllDevicesView".
    /// </summary>
    [Export("AllDevicesView")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class AllDevicesView : UserControl
    {
        [ImportingConstructor]
        internal AllDevicesView(AllDevicesViewModel vm, RestartDeviceCommand restartDeviceCommand, FlushOverlaysCommand flushOverlaysCommand)
        {
            RestartDeviceCommand = restartDeviceCommand;
            FlushOverlaysCommand = flushOverlaysCommand;

            this.InitializeComponent();

            this.DataContext = vm;
            // A click that lands beside the items clears the selection flags.
            UnlocatedList.PreviewMouseLeftButtonDown += (s, e) => vm.BackgroundClickCommand.Execute(s);
            LocatedList.PreviewMouseLeftButtonDown += (s, e) => vm.BackgroundClickCommand.Execute(s);
            // The wait for the first devices starts once the list is shown; StartCommand runs once.
            this.Loaded += (s, e) =>
            {
                if (vm.StartCommand.CanExecute(null))
                {
                    vm.StartCommand.Execute(null);
                }
            };
        }

        public ICommand RestartDeviceCommand { get; }

        public ICommand FlushOverlaysCommand { get; }
    }
}
