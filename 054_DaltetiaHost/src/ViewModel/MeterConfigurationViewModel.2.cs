/*
 * Exposes meter settings to the view. The decay interval is kept in MeterRenderingConfiguration
 * and saved to user settings. The envelope playback options pass straight through to a shared
 * MeterEnvelopePlaybackSettings object. Those pass-through properties raise nothing themselves;
 * OnPlaybackSettingsChanged re-raises the settings object's PropertyChanged under this class's
 * names, plus the enabled flags derived from them. The start and stop commands set IsRunning and
 * are enabled in turn: one when it is false, the other when it is true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows.Input;

using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Host.Infrastructure;
using Daltetia.Host.Properties;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(MeterConfigurationViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MeterConfigurationViewModel : BindableBase
    {
        private readonly MeterEnvelopePlaybackSettings _playbackSettings;
        private readonly DelegateCommand _startCommand;
        private readonly DelegateCommand _stopCommand;

        private int _decayInterval;

        public int MinDecayInterval => MeterRenderingConfiguration.MinMs;

        public int MaxDecayInterval => MeterRenderingConfiguration.MaxMs;

        /// <summary>
        /// Assigns to MeterRenderingConfiguration first and then reads the value back, so the saved
        /// setting and the cached field hold what that property ends up with rather than the raw
        /// input. The check compares against the cached field, so assigning the current value
        /// writes nothing.
        /// </summary>
        public int DecayInterval
        {
            get => _decayInterval;
            set
            {
                if (_decayInterval != value)
                {
                    MeterRenderingConfiguration.IntervalMs = value;
                    Settings.Default.MeterDecayInterval = MeterRenderingConfiguration.IntervalMs;
                    Settings.Default.Save();
                    _decayInterval = MeterRenderingConfiguration.IntervalMs;
                    RaisePropertyChanged(nameof(DecayInterval));
                }
            }
        }

        public bool IsEnvelopeUIVisible => Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode;

        /// <summary>
        /// Fixed bounds offered to the view; MeterGainDb itself does not enforce them.
        /// </summary>
        public double MinMeterGainDb => -24d;

        public double MaxMeterGainDb => 24d;

        /// <summary>
        /// Reads and writes go straight to the settings object; change notification for this and
        /// the following pass-through properties arrives through OnPlaybackSettingsChanged.
        /// </summary>
        public double MeterGainDb
        {
            get => _playbackSettings.GainDb;
            set => _playbackSettings.GainDb = value;
        }

        public bool RandomiseTrackPerDevice
        {
            get => _playbackSettings.RandomiseTrackPerDevice;
            set => _playbackSettings.RandomiseTrackPerDevice = value;
        }

        public bool FullRandomMetering
        {
            get => _playbackSettings.FullRandomMetering;
            set => _playbackSettings.FullRandomMetering = value;
        }

        public string SelectedTrackName
        {
            get => _playbackSettings.SelectedTrackName;
            set => _playbackSettings.SelectedTrackName = value;
        }

        public IReadOnlyList<string> AvailableTracks => _playbackSettings.AvailableTracks;

        /// <summary>
        /// Envelope controls are disabled while full random metering is on.
        /// </summary>
        public bool AreEnvelopeControlsEnabled
        {
            get => !_playbackSettings.FullRandomMetering;
        }

        /// <summary>
        /// Enabled only when neither random mode is on. For example, RandomiseTrackPerDevice true
        /// with FullRandomMetering false still disables track selection.
        /// </summary>
        public bool IsTrackSelectionEnabled
        {
            get => !_playbackSettings.FullRandomMetering && !_playbackSettings.RandomiseTrackPerDevice;
        }

        public bool IsMeterNoiseRunning => _playbackSettings.IsRunning;

        public ICommand StartMeterNoiseCommand { get; }

        public ICommand StopMeterNoiseCommand { get; }

        [ImportingConstructor]
        public MeterConfigurationViewModel(MeterEnvelopePlaybackSettings playbackSettings)
        {
            // Pushes the saved interval into the configuration before caching it, so DecayInterval
            // starts from whatever the configuration holds after that assignment.
            MeterRenderingConfiguration.IntervalMs = Settings.Default.MeterDecayInterval;
            _decayInterval = MeterRenderingConfiguration.IntervalMs;

            _playbackSettings = playbackSettings;
            _playbackSettings.PropertyChanged += OnPlaybackSettingsChanged;

            // The canExecute checks make the pair mutually exclusive; they are re-queried only
            // when IsRunning changes, in OnPlaybackSettingsChanged.
            _startCommand = new DelegateCommand(() => _playbackSettings.IsRunning = true, () => !_playbackSettings.IsRunning);
            _stopCommand = new DelegateCommand(() => _playbackSettings.IsRunning = false, () => _playbackSettings.IsRunning);

            StartMeterNoiseCommand = _startCommand;
            StopMeterNoiseCommand = _stopCommand;
        }

        private void OnPlaybackSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each derived flag is re-raised along with the setting it reads: FullRandomMetering
            // affects both enabled flags, while RandomiseTrackPerDevice affects only
            // IsTrackSelectionEnabled. Names not listed here are ignored.
            switch (e.PropertyName)
            {
                case nameof(MeterEnvelopePlaybackSettings.GainDb):
                    RaisePropertyChanged(nameof(MeterGainDb));
                    break;
                case nameof(MeterEnvelopePlaybackSettings.RandomiseTrackPerDevice):
                    RaisePropertyChanged(nameof(RandomiseTrackPerDevice));
                    RaisePropertyChanged(nameof(IsTrackSelectionEnabled));
                    break;
                case nameof(MeterEnvelopePlaybackSettings.FullRandomMetering):
                    RaisePropertyChanged(nameof(FullRandomMetering));
                    RaisePropertyChanged(nameof(AreEnvelopeControlsEnabled));
                    RaisePropertyChanged(nameof(IsTrackSelectionEnabled));
                    break;
                case nameof(MeterEnvelopePlaybackSettings.SelectedTrackName):
                    RaisePropertyChanged(nameof(SelectedTrackName));
                    break;
                case nameof(MeterEnvelopePlaybackSettings.AvailableTracks):
                    RaisePropertyChanged(nameof(AvailableTracks));
                    break;
                case nameof(MeterEnvelopePlaybackSettings.IsRunning):
                    RaisePropertyChanged(nameof(IsMeterNoiseRunning));
                    _startCommand.RaiseCanExecuteChanged();
                    _stopCommand.RaiseCanExecuteChanged();
                    break;
            }
        }
    }
}
