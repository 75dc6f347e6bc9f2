/*
 * Input channel view models: the abstract base keeps the DriveModule and declares the name
 * members. InputDspViewModel exposes the DSP input's single BandInfoPath as a read-write Name and
 * passes its value changes on as Name changes.
 */
using System.Linq;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using System.Collections.Generic;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    internal abstract class InputChannelViewModelBase : BindableBase
    {
        #region Fields
        private readonly DriveModule _module;
        #endregion Fields

        #region Constructors
        protected InputChannelViewModelBase(DriveModule module)
        {
            _module = module;
        }
        #endregion Constructors

        public abstract string Name { get; set; }
        public abstract string LogicalName { get; }

        #region Properties
        public DriveModule Module
        {
            get { return _module; }
        }

        public string Source
        {
            get { return "TODO"; }
        }

        public List<SourceChannelConfiguration> SourceChannels { get; set; }
        #endregion Properties
    }

    internal sealed class InputDspViewModel : InputChannelViewModelBase
    {
        #region Fields
        private readonly BandInfoPath _dspName;
        #endregion Fields

        #region Constructors
        public InputDspViewModel(DriveModule module) : base(module)
        {
            // Trimmed once at construction; later changes to the input's logical name are not
            // reflected here.
            LogicalName = module.Input.LogicalName.Trim();
            // Single throws unless the input holds exactly one BandInfoPath value.
            _dspName = ((IInputDspModel)module.Input).Values.OfType<BandInfoPath>().Single();
            _dspName.PropertyChanged += (s, e) =>
            {
                // nameof gives "Value", so only changes to the path's Value raise Name.
                if (e.PropertyName != nameof(_dspName.Value)) return;
                RaisePropertyChanged(nameof(Name));
            };
            DeviceBrandId = module.SourceDevice.DeviceInfo.OemBrandId;
        }
        #endregion Constructors

        #region Properties
        public override string Name
        {
            get { return _dspName.Value; }
            // Writes into the shared model; the handler above then raises Name.
            set { _dspName.Value = value; }
        }

        public string DeviceBrandId { get; }

        public override string LogicalName { get; }

        #endregion Properties
    }
}
