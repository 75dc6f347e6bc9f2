using System;
using Daltetia.Core.Behaviors;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Amplifier gain panel of an output crossover.
    /// </summary>
    public sealed class AscAmpGainViewModel : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged
    {
        private double _ampGain;
        private bool _isVisible;
        private readonly bool _readOnly;

        /// <summary>
        /// Subject and AmpGainFilterPolicy must be assigned before AmpGain is set.
        /// </summary>
        internal AscAmpGainViewModel(string oemId, bool readOnly)
        {
            _isVisible = true;
            DeviceBrandId = oemId;
            _readOnly = readOnly;
        }

        public event EventHandler StateChanged;

        public AscAmpGainConfig Subject { get; set; }

        public double AmpGain
        {
            get => _ampGain;
            set
            {
                // Snapped through the policy; only a real change is written and raises StateChanged.
                var newValue = AmpGainFilterPolicy.Parse(value);
                if (SetProperty(ref _ampGain, newValue))
                {
                    Subject.AmpGain = newValue;
                    StateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IDoubleFilterPolicy AmpGainFilterPolicy { get; internal set; }

        public DoubleDialCursorProvider AmpGainDialCursor { get; internal set; }

        /// <summary>
        /// OEM id of the preset.
        /// </summary>
        public string DeviceBrandId { get; }

        public override bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsReadOnly => _readOnly;
    }
}
