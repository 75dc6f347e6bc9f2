/*
 * Holds the parts of one selection as plain settable properties: an input flag, a drive module, an
 * output DSP model and a selectable channel view model.
 */
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    internal class LastSingleSelection
    {
        public bool IsInput { get; set; }
        public DriveModule SelectedDriveModule { get; set; }
        public Data.IOutputDspModel OutputDspModel { get; set; }
        public IChannelSelectable DspVM { get; set; }
    }
}
