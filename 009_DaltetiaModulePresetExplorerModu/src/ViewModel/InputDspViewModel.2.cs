/*
 * Shows an input DSP channel. LogicalName is the input's trimmed logical name, fixed at
 * construction. Name reads and writes the input's BandInfoPath value and raises a Name change
 * whenever that value changes.
 */
#region

using System;
using System.Linq;
using Prism.Mvvm;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

#endregion

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal sealed class InputDspViewModel : InputChannelViewModelBase
    {
        private readonly BandInfoPath _dspName;

        public InputDspViewModel(DriveModule module)
            : base(module)
        {
            LogicalName = module.Input.LogicalName.Trim();
            // The cast requires an input DSP model, and Single throws unless its values hold
            // exactly one BandInfoPath.
            _dspName = ((IInputDspModel) module.Input).Values.OfType<BandInfoPath>().Single();
            _dspName.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(_dspName.Value)) return;
                RaisePropertyChanged(nameof(Name));
            };
        }

        public override string Name
        {
            get => _dspName.Value;
            set => _dspName.Value = value;
        }

        public override string LogicalName { get; }
    }
}
