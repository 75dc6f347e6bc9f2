/*
 * Connects two meter decay intervals between the UI, the smoothed-meter provider and the saved
 * application settings. The constructor first pushes the saved values into the provider and then
 * caches what the provider reports. Each setter follows the same order: write to the provider,
 * read the provider's value back into the settings and save them, update the cache, then raise the
 * change. The bounds for binding are taken straight from the provider.
 */
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Properties;
using System.ComponentModel.Composition;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(MeterConfigurationViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MeterConfigurationViewModel : BindableBase
    {
        private readonly ISmoothedMetersProvider _smoothMetersFac;
        private int _decayInterval;
        private int _peakHoldDecayInterval;

        public int MinDecayInterval => _smoothMetersFac.MinDecayInterval;

        public int MaxDecayInterval => _smoothMetersFac.MaxDecayInterval;

        public int PeakHoldDecayInterval
        {
            get { return _peakHoldDecayInterval; }
            set
            {
                // Compares against the cached value, so setting the same number again skips the
                // provider write and the disk save.
                if (_peakHoldDecayInterval == value)
                    return;

                _smoothMetersFac.PeakHoldDecayInterval = value;
                // The saved value and the cached field come from the provider's getter, not from
                // the requested value.
                Settings.Default.MeterPeakHoldDecayInterval = _smoothMetersFac.PeakHoldDecayInterval;
                Settings.Default.Save();

                _peakHoldDecayInterval = _smoothMetersFac.PeakHoldDecayInterval;

                RaisePropertyChanged(nameof(PeakHoldDecayInterval));
            }
        }

        public int DecayInterval
        {
            get { return _decayInterval; }
            set
            {
                if (_decayInterval == value)
                    return;

                _smoothMetersFac.DecayInterval = value;
                Settings.Default.MeterDecayInterval = _smoothMetersFac.DecayInterval;
                Settings.Default.Save();

                _decayInterval = _smoothMetersFac.DecayInterval;

                RaisePropertyChanged(nameof(DecayInterval));
            }
        }

        [ImportingConstructor]
        public MeterConfigurationViewModel(ISmoothedMetersProvider smoothMetersFac)
        {
            _smoothMetersFac = smoothMetersFac;
            // The saved values must reach the provider before the fields are cached, so that the
            // fields hold the provider's values.
            _smoothMetersFac.DecayInterval = Settings.Default.MeterDecayInterval;
            _smoothMetersFac.PeakHoldDecayInterval = Settings.Default.MeterPeakHoldDecayInterval;
            _decayInterval = _smoothMetersFac.DecayInterval;
            _peakHoldDecayInterval = _smoothMetersFac.PeakHoldDecayInterval;
        }
    }
}
