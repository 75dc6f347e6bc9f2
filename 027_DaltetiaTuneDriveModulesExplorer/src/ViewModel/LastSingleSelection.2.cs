using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    /// <summary>
    /// Remembers the most recent single selection
    /// </summary>
    class LastSingleSelection
    {
        /// <summary>
        /// True if the selected DSP item's DSP is a Input-parented DSP. False otherwise
        /// </summary>
        public bool IsInput { get; set; }

        /// <summary>
        /// The Driver module said this DSP was selected.
        /// </summary>
        public DriveModule SelectedDriveModule { get; set; }

        /// <summary>
        /// If IsInput is false, this is the DSP that was selected.
        /// </summary>
        public IOutputDspModel OutputDspModel { get; set; }

        /// <summary>
        /// Reference to the VM that was fired select event for
        /// </summary>
        public IChannelSelectable DspVM { get; set; }
    }
}
