using Daltetia.Firmware.Update.Module.ViewModel;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Daltetia.Firmware.Update.Module.Views
{
    /// <summary>
    /// The multi-device firmware update screen, reached by the shell's navigation of the
    /// multi-device firmware update region to "Multi.Device.Firmware.Update.Workspace".
    /// </summary>
    [Export("Multi.Device.Firmware.Update.Workspace")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class GangFirmwareUpdateView : UserControl
    {
        [ImportingConstructor]
        public GangFirmwareUpdateView(GangFirmwareUpdateViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;

            // The select-all box runs the command for the state the user clicked it into.
            SelectAll.Checked += (s, e) => vm.SelectPendingFirmwareUpdateItemCommand.Execute(null);
            SelectAll.Unchecked += (s, e) => vm.DeSelectPendingFirmwareUpdateItemCommand.Execute(null);
            SelectAll.Indeterminate += (s, e) => vm.IndeterminateSelectPendingFirmwareUpdateItemCommand.Execute(null);
            // Each time the screen is shown the last device selection is published again.
            Loaded += (s, e) => vm.SetupViewCommand.Execute(null);
        }
    }
}
