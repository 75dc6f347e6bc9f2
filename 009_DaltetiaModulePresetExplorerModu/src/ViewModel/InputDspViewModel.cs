/*
 * Input view model for DSP inputs, where Name reads and writes the input's BandInfoPath value and
 * only changes to that value are raised again as Name changes.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using System.Linq;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal sealed class InputDspViewModel : InputChannelViewModelBase
    {
        readonly BandInfoPath _dspName;

        public InputDspViewModel(DriveModule module) : base(module)
        {
            LogicalName = module.Input.LogicalName.Trim();
            // Single throws unless the input's values hold exactly one BandInfoPath.
            _dspName = ((IInputDspModel)module.Input).Values.OfType<BandInfoPath>().Single();
            _dspName.PropertyChanged += (s, e) => { if (e.PropertyName != nameof(_dspName.Value)) return; RaisePropertyChanged(nameof(Name)); };
            // Read once here, so a later change on the device does not reach this property.
            DeviceBrandId = module.SourceDevice.DeviceInfo.OemBrandId;
        }

        public override string Name { get => _dspName.Value; set => _dspName.Value = value; }
        public string DeviceBrandId { get; }
        public override string LogicalName { get; }
    }
}
