/*
 * Presents one output DSP channel of a drive module to the view: gain, delay, mute, polarity, name
 * and hide flags come from entities picked out of the subject's Values, and their PropertyChanged
 * events are relayed as this view model's own notifications. Writes to gain, delay, mute and
 * polarity go through the Apply methods, which reach every selected channel while multi-select
 * mode is on and the cached lists are non-empty, and otherwise only this channel. Selection
 * changes arrive as event aggregator events on the UI thread. Delay is shown in the session's
 * display units and reformatted when those settings change. Dispose detaches what the constructor
 * attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using System.ComponentModel.Composition;
using Daltetia.Session;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    /// <summary>
    /// The debugger view shows Name and ChannelTitle without quotes.
    /// </summary>
    [DebuggerDisplay("{Name,nq}, {ChannelTitle,nq}")]
    internal sealed class AscOutputDspViewModel : OutputDspViewModelBase
    {
        private readonly OutputDelayTime _delayTimeSubject;
        private readonly DelayTimeDisplayConverter _displayDelayTimeConverter;
        private readonly IDoubleFilterPolicy _gainFilter;
        private readonly OutputGain _gainSubject;
        private readonly OutputHideDelay _hideDelay;
        private readonly OutputHideGain _hideGain;
        private readonly OutputHidePolarity _hidePolarity;
        private readonly OutputMute _mute;
        private readonly Muteall _muteAll;
        private readonly InfoBandName _nameSubject;
        private readonly OutputPolarity _polaritySubject;
        private readonly OutputChannelTitleFormatter _titleFormatter;
        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate instance; a new lambda there
        /// would not match and the handler would stay attached.
        /// </summary>
        private readonly EventHandler<SmoothedValueChangedEventArgs> _gainMeterChangedHandler;
        /// <summary>
        /// Written by the title formatter's callback, which also raises ChannelTitle.
        /// </summary>
        private string _channelTitle;
        private string _displayDelayTime;
        private bool _isDisposed;
        private bool _relativeGainLimited;
        private bool _isRelativeMode;
        /// <summary>
        /// The Apply methods read this backing field directly; the public setter also manages the
        /// deadband observer.
        /// </summary>
        private bool _isCurrentlyInMultiSelectMode;
        private double _preParsedGain;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Set only while this channel is part of a multi-selection with an observer; null
        /// otherwise, so unsubscribing can be repeated.
        /// </summary>
        private IRelativeDeadbandObserver<RelativeGainDeadband> _relativeGainDeadbandObserver;
        /// <summary>
        /// The four lists start empty rather than null, so the Count checks in the Apply methods
        /// need no null test. They are filled together, one entry per selected channel, this
        /// channel included.
        /// </summary>
        private IReadOnlyList<OutputMute> _multiSelectedMutes = Array.Empty<OutputMute>();
        private IReadOnlyList<OutputGain> _multiSelectedGains = Array.Empty<OutputGain>();
        private IReadOnlyList<OutputPolarity> _multiSelectedPolarities = Array.Empty<OutputPolarity>();
        private IReadOnlyList<OutputDelayTime> _multiSelectedDelays = Array.Empty<OutputDelayTime>();

        public AscOutputDspViewModel(DriveModuleViewModelBase parent, DriveModule module, IOutputDspModel subject,
            ISmoothedMeterLevel gainMeterSubject, ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
            Muteall muteAll, IEventAggregator eventAggregator, IProtectionMeterObserver limitThermalGainReductionMeterObserver,
            IProtectionMeterObserver limitExcursionGainReductionMeterObserver) : base(parent, module, subject)
        {
            SmoothedMeterLevel = gainMeterSubject;
            // The async lambda becomes an async void handler, so whoever raises Changed does not
            // wait for the GUI notification to finish.
            _gainMeterChangedHandler = async (s, e) => await GainMeter_PropertyChanged(s, e);
            SmoothedMeterLevel.Changed += _gainMeterChangedHandler;
            LimitThermalGainReductionMeter = limitThermalGainReductionMeterObserver;
            LimitExcursionGainReductionMeter = limitExcursionGainReductionMeterObserver;

            _eventAggregator = eventAggregator;

            // The formatter reports later title changes through this callback; the title it holds
            // now is read just below.
            _titleFormatter = new OutputChannelTitleFormatter(subject, string.Empty, t =>
            {
                _channelTitle = t;
                RaisePropertyChanged(nameof(ChannelTitle));
            });
            _channelTitle = _titleFormatter.Title;

            var entityPicker = new EntityPickerProvider(subject.Values);

            _hidePolarity = entityPicker.FetchOne<OutputHidePolarity>();
            _hidePolarity.PropertyChanged += HidePolarity_PropertyChanged;

            // First throws if the subject has no OutputHideGain entity.
            _hideGain = subject.Values.OfType<OutputHideGain>().First();
            _hideGain.PropertyChanged += HideGain_PropertyChanged;

            _hideDelay = entityPicker.FetchOne<OutputHideDelay>();
            _hideDelay.PropertyChanged += HideDelay_PropertyChanged;

            _nameSubject = entityPicker.FetchOne<InfoBandName>();
            _nameSubject.PropertyChanged += NameSubject_PropertyChanged;
            // The cast throws unless the name's constraints are an EntityLegalRange; the upper
            // bound is truncated to int, so 16.0 gives a limit of 16.
            var nameRange = (EntityLegalRange)_nameSubject.Contraints;
            MaxNameLength = (int)nameRange.RealUpper;

            _mute = entityPicker.FetchOne<OutputMute>();
            _mute.PropertyChanged += Mute_PropertyChanged;

            _muteAll = muteAll;
            _muteAll.PropertyChanged += MuteAll_PropertyChanged;

            _polaritySubject = entityPicker.FetchOne<OutputPolarity>();
            _polaritySubject.PropertyChanged += PolaritySubject_PropertyChanged;

            _gainSubject = entityPicker.FetchOne<OutputGain>();
            // The dial reads the current gain through the lambda and writes through ApplyGain, so
            // dial moves reach every selected channel as well.
            GainDialCursor = new DoubleDialCursorProvider(_gainSubject.QuantisedValues, () => _gainSubject.Value, ApplyGain);
            // The dial is positioned at construction. GainSubject_PropertyChanged moves it again
            // on each change and raises Gain.
            GainDialCursor.Situate();

            // The export lifetime is disposed once the filter is created; only the filter built
            // from the gain's quantised values is kept.
            using (var exporterLifetime = filterPolicyFactory.CreateExport())
            {
                var exporter = exporterLifetime.Value;
                _gainFilter = exporter.Create(_gainSubject.QuantisedValues);
            }

            var gainRange = (EntityLegalRange)_gainSubject.Contraints;
            _gainSubject.PropertyChanged += GainSubject_PropertyChanged;

            // Meter bounds come from a fresh display configuration, not from the gain entity's
            // range.
            var displayRange = new GainMeterDisplayConfiguration();
            MinGainMeterLevel = displayRange.Minimum;
            MaxGainMeterLevel = displayRange.Maximum;

            _delayTimeSubject = entityPicker.FetchOne<OutputDelayTime>();
            _delayTimeSubject.PropertyChanged += DelayTimeSubject_PropertyChanged;

            // Works like the gain dial: reads the delay entity and writes through ApplyDelayTime.
            DelayTimeCursor = new DoubleDialCursorProvider(_delayTimeSubject.QuantisedValues, () => _delayTimeSubject.Value, ApplyDelayTime);
            DelayTimeCursor.Situate();

            _displayDelayTimeConverter = new DelayTimeDisplayConverter();
            // Fills the display string now, since no change event has arrived yet.
            RefreshDisplayDelayTime();

            // A static event keeps a reference to this instance until the handler is removed in
            // Dispose.
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;
            DeviceBrandId = module.SourceDevice.DeviceInfo.OemBrandId;

            _eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(MultiOutputChannelsSelectedChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(NoOutputChannelSelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<OutputChannelSelectedEvent>().Subscribe(SingleOutputChannelSelected, ThreadOption.UIThread);
            // The extra true asks Prism to keep a strong reference to this subscriber; the other
            // three use Prism's default weak reference.
            _eventAggregator.GetEvent<RelativeModeEnabled>().Subscribe(RelativeModeChanged, ThreadOption.UIThread, true);
        }

        public ISmoothedMeterLevel SmoothedMeterLevel { get; }

        /// <summary>
        /// Like a single selection, this leaves multi-select mode; the setter also drops the
        /// deadband observer.
        /// </summary>
        private void NoOutputChannelSelected()
        {
            ClearMultiSelectedEntities();
            IsCurrentlyInMultiSelectMode = false;
        }

        private void SingleOutputChannelSelected(OutputChannelSelectedEventPayload payload)
        {
            ClearMultiSelectedEntities();
            IsCurrentlyInMultiSelectMode = false;
        }

        /// <summary>
        /// The sequence is read once into a list. This channel is found by reference equality of
        /// its model with Subject. If it is not among the selected channels, multi-select mode ends
        /// for it. Otherwise the entities of every selected channel are cached, the mode is
        /// switched on and the deadband observer is replaced with the one paired with this channel.
        /// </summary>
        private void MultiOutputChannelsSelectedChanged(IEnumerable<Tuple<DriveModule, IOutputDspModel, IRelativeDeadbandObserver<RelativeGainDeadband>>> devices)
        {
            var deviceList = devices.ToList();
            var thisChannel = deviceList.FirstOrDefault(t => ReferenceEquals(t.Item2, Subject));
            if (thisChannel == null)
            {
                ClearMultiSelectedEntities();
                IsCurrentlyInMultiSelectMode = false;
                return;
            }

            // The lists are filled before the mode flag is set. If the mode was already on, the
            // setter returns early and RelativeGainLimited keeps its value.
            CacheMultiSelectedEntities(deviceList.Select(t => t.Item2));
            IsCurrentlyInMultiSelectMode = true;
            // The old observer is detached first, so repeated multi-select events do not stack
            // handlers.
            UnsubscribeRelativeGainDeadbandObserver();
            var relativeObserver = thisChannel.Item3;
            if (relativeObserver != null)
            {
                _relativeGainDeadbandObserver = relativeObserver;
                _relativeGainDeadbandObserver.RelativeDeadbandChanged += RelativeGainLimitChanged;
            }
        }

        /// <summary>
        /// Each call replaces the four lists; it does not add to them. FetchOne runs once per
        /// entity type on each channel.
        /// </summary>
        private void CacheMultiSelectedEntities(IEnumerable<IOutputDspModel> channels)
        {
            var mutes = new List<OutputMute>();
            var gains = new List<OutputGain>();
            var polarities = new List<OutputPolarity>();
            var delays = new List<OutputDelayTime>();

            foreach (var channel in channels)
            {
                var picker = new EntityPickerProvider(channel.Values);
                mutes.Add(picker.FetchOne<OutputMute>());
                gains.Add(picker.FetchOne<OutputGain>());
                polarities.Add(picker.FetchOne<OutputPolarity>());
                delays.Add(picker.FetchOne<OutputDelayTime>());
            }

            _multiSelectedMutes = mutes;
            _multiSelectedGains = gains;
            _multiSelectedPolarities = polarities;
            _multiSelectedDelays = delays;
        }

        private void ClearMultiSelectedEntities()
        {
            _multiSelectedMutes = Array.Empty<OutputMute>();
            _multiSelectedGains = Array.Empty<OutputGain>();
            _multiSelectedPolarities = Array.Empty<OutputPolarity>();
            _multiSelectedDelays = Array.Empty<OutputDelayTime>();
        }

        /// <summary>
        /// Relative mode shifts every selected gain by the requested value minus this channel's
        /// current gain. For example, with this channel at -6 and the others at -6 and -10, a
        /// request of -3 gives a delta of 3, so the gains become -3, -3 and -7. A zero delta writes
        /// nothing. Absolute mode writes the same value to every selected gain. Outside
        /// multi-select mode, or with no cached gains, only this channel is written.
        /// </summary>
        private void ApplyGain(double value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedGains.Count > 0)
            {
                if (_isRelativeMode)
                {
                    var delta = value - _gainSubject.Value;
                    if (delta == 0.0) return;
                    foreach (var gain in _multiSelectedGains)
                        gain.Value = gain.Value + delta;
                }
                else
                {
                    foreach (var gain in _multiSelectedGains)
                        gain.Value = value;
                }
            }
            else
            {
                _gainSubject.Value = value;
            }
        }

        /// <summary>
        /// Delay always writes the same absolute value to every selected channel, even in relative
        /// mode.
        /// </summary>
        private void ApplyDelayTime(double value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedDelays.Count > 0)
            {
                foreach (var delay in _multiSelectedDelays)
                    delay.Value = value;
            }
            else
            {
                _delayTimeSubject.Value = value;
            }
        }

        /// <summary>
        /// Follows the same fan-out rule as ApplyDelayTime; ApplyPolarity below does too.
        /// </summary>
        private void ApplyMute(bool value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedMutes.Count > 0)
            {
                foreach (var mute in _multiSelectedMutes)
                    mute.Value = value;
            }
            else
            {
                _mute.Value = value;
            }
        }

        private void ApplyPolarity(bool value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedPolarities.Count > 0)
            {
                foreach (var polarity in _multiSelectedPolarities)
                    polarity.Value = value;
            }
            else
            {
                _polaritySubject.Value = value;
            }
        }

        private void RelativeModeChanged(bool e)
        {
            IsRelativeMode = e;
        }

        /// <summary>
        /// Copies the observer's flag and pre-parsed gain into bindable properties. It runs only
        /// while attached in multi-select mode.
        /// </summary>
        private void RelativeGainLimitChanged(object sender, RelativeGainDeadband e)
        {
            RelativeGainLimited = e.RelativeGainDeadbandEnabled;
            PreParsedGain = e.PreParsedGain;
        }

        public DoubleDialCursorProvider DelayTimeCursor { get; }

        public string ChannelTitle => _channelTitle;

        /// <summary>
        /// The setter is private and is used by DisplayDelayTime. It raises DelayTime directly, and
        /// the subject's change handler raises it again.
        /// </summary>
        public double DelayTime
        {
            get => _delayTimeSubject.Value;
            private set
            {
                ApplyDelayTime(value);
                RaisePropertyChanged(nameof(DelayTime));
            }
        }

        public string DisplayDelayTime
        {
            get => _displayDelayTime;
            set
            {
                // The user's text is converted to milliseconds using the current units and ambient
                // temperature, then written through DelayTime.
                DelayTime = _displayDelayTimeConverter.ConvertToMilliseconds(value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature);

                // Reformats from the delay read back from the subject, so the display shows the
                // value the subject now holds, not the text that was typed.
                SetProperty(ref _displayDelayTime,
                    _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(DelayTime,
                        CurrentSessionConfiguration.DelayDisplayUnits.ToString(), CurrentSessionConfiguration.AmbientTemperature));
            }
        }

        public double Gain
        {
            get => _gainSubject.Value;
            // The requested value goes through the filter built from the gain's quantised values
            // before it is applied.
            set => ApplyGain(_gainFilter.Parse(value));
        }

        public bool IsVxLimiterActive { get; private set; }

        /// <summary>
        /// The flag changes only when the smoothed value crosses 0.025. It is set on the raising
        /// thread, and the notification is sent through the GUI invoker only on a change.
        /// </summary>
        private async Task GainMeter_PropertyChanged(object sender, SmoothedValueChangedEventArgs e)
        {
            var isOn = e.Value > 0.025;
            if (isOn != IsVxLimiterActive)
            {
                IsVxLimiterActive = isOn;
                await SafeGuiOptimizedInvoker.InvokeAsync(() => RaisePropertyChanged(nameof(IsVxLimiterActive)));
            }
        }

        public bool RelativeGainLimited
        {
            get => _relativeGainLimited;
            set => SetProperty(ref _relativeGainLimited, value);
        }

        public double PreParsedGain
        {
            get => _preParsedGain;
            set => SetProperty(ref _preParsedGain, value);
        }

        public bool IsRelativeMode
        {
            get => _isRelativeMode;
            set => SetProperty(ref _isRelativeMode, value);
        }

        /// <summary>
        /// Setting the same value does nothing. Leaving the mode detaches the deadband observer.
        /// Every real change resets RelativeGainLimited to false.
        /// </summary>
        public bool IsCurrentlyInMultiSelectMode
        {
            get => _isCurrentlyInMultiSelectMode;
            set
            {
                if (_isCurrentlyInMultiSelectMode == value) return;
                if (!value) UnsubscribeRelativeGainDeadbandObserver();
                _isCurrentlyInMultiSelectMode = value;
                RelativeGainLimited = false;
                RaisePropertyChanged(nameof(IsCurrentlyInMultiSelectMode));
            }
        }

        public DoubleDialCursorProvider GainDialCursor { get; }

        /// <summary>
        /// The hide flags are int entity values passed through unchanged.
        /// </summary>
        public int IsDelayHidden => _hideDelay.Value;

        public int IsGainHidden => _hideGain.Value;

        public bool IsMuteAll => _muteAll.Value;

        public bool IsMuted
        {
            get => _mute.Value;
            set => ApplyMute(value);
        }

        public int IsPolarityHidden => _hidePolarity.Value;

        public ICommand LoadedCommand { get; }

        public double MaxGainMeterLevel { get; }
        public int MaxNameLength { get; }
        public double MinGainMeterLevel { get; }

        /// <summary>
        /// Own mute wins over mute-all: with both on, the state is StandardMuteOn. Both mute
        /// handlers raise this property.
        /// </summary>
        public MuteState MuteState
        {
            get
            {
                if (_mute.Value) return MuteState.StandardMuteOn;
                if (_muteAll.Value) return MuteState.MuteAll;
                return MuteState.StandardMuteOff;
            }
        }

        public string Name
        {
            get => _nameSubject.Value;
            // Writes only this channel's name, even in multi-select mode. The view is updated when
            // NameSubject_PropertyChanged relays the change.
            set => _nameSubject.Value = value;
        }

        public bool Polarity
        {
            get => _polaritySubject.Value;
            set => ApplyPolarity(value);
        }

        public ICommand UnLoadedCommand { get; }

        private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two settings used in delay conversion trigger a redisplay; other session
            // changes are ignored.
            if (e.PropertyName == nameof(CurrentSessionConfiguration.DelayDisplayUnits) ||
                e.PropertyName == nameof(CurrentSessionConfiguration.AmbientTemperature))
            {
                RefreshDisplayDelayTime();
            }
        }

        public string DeviceBrandId { get; }

        public IProtectionMeterObserver LimitThermalGainReductionMeter { get; }

        public IProtectionMeterObserver LimitExcursionGainReductionMeter { get; }

        private void DelayTimeSubject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The delay update runs through the GUI invoker. The cursor moves, the display text is
            // reformatted and DelayTime is raised.
            SafeGuiInvoker.TryInvoke(() =>
            {
                DelayTimeCursor.Situate();
                RefreshDisplayDelayTime();
                RaisePropertyChanged(nameof(DelayTime));
            }, true);
        }

        private void RefreshDisplayDelayTime()
        {
            // The property name is given explicitly because this runs outside the DisplayDelayTime
            // setter.
            SetProperty(ref _displayDelayTime,
                _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(_delayTimeSubject.Value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(), CurrentSessionConfiguration.AmbientTemperature),
                nameof(DisplayDelayTime));
        }

        /// <summary>
        /// Unlike the delay handler, this moves the dial and raises Gain on the thread that raised
        /// the change.
        /// </summary>
        private void GainSubject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GainDialCursor.Situate();
            RaisePropertyChanged(nameof(Gain));
        }

        private void PolaritySubject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Polarity));
        }

        /// <summary>
        /// MuteState depends on both mute entities, so both handlers raise it.
        /// </summary>
        private void MuteAll_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsMuteAll));
            RaisePropertyChanged(nameof(MuteState));
        }

        private void Mute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsMuted));
            RaisePropertyChanged(nameof(MuteState));
        }

        private void NameSubject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Name));
        }

        private void HideDelay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsDelayHidden));
        }

        private void HideGain_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsGainHidden));
        }

        private void HidePolarity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsPolarityHidden));
        }

        /// <summary>
        /// Calling this again is harmless: after the first call the field is null.
        /// </summary>
        private void UnsubscribeRelativeGainDeadbandObserver()
        {
            if (_relativeGainDeadbandObserver != null)
            {
                _relativeGainDeadbandObserver.RelativeDeadbandChanged -= RelativeGainLimitChanged;
                _relativeGainDeadbandObserver = null;
            }
        }

        /// <summary>
        /// The flag makes cleanup run at most once. Each handler and subscription attached in the
        /// constructor is removed, and the delay cursor and both protection meters are disposed.
        /// The base Dispose is called on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    SmoothedMeterLevel.Changed -= _gainMeterChangedHandler;
                    _delayTimeSubject.PropertyChanged -= DelayTimeSubject_PropertyChanged;
                    _hidePolarity.PropertyChanged -= HidePolarity_PropertyChanged;
                    _hideGain.PropertyChanged -= HideGain_PropertyChanged;
                    _hideDelay.PropertyChanged -= HideDelay_PropertyChanged;
                    _nameSubject.PropertyChanged -= NameSubject_PropertyChanged;
                    _mute.PropertyChanged -= Mute_PropertyChanged;
                    _muteAll.PropertyChanged -= MuteAll_PropertyChanged;
                    _polaritySubject.PropertyChanged -= PolaritySubject_PropertyChanged;
                    _gainSubject.PropertyChanged -= GainSubject_PropertyChanged;
                    CurrentSessionConfiguration.StaticPropertyChanged -= SessionPropertyChanged;
                    DelayTimeCursor.DisposeOf();
                    LimitThermalGainReductionMeter.DisposeOf();
                    LimitExcursionGainReductionMeter.DisposeOf();
                    UnsubscribeRelativeGainDeadbandObserver();
                    _eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>().Unsubscribe(MultiOutputChannelsSelectedChanged);
                    _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Unsubscribe(NoOutputChannelSelected);
                    _eventAggregator.GetEvent<OutputChannelSelectedEvent>().Unsubscribe(SingleOutputChannelSelected);
                    _eventAggregator.GetEvent<RelativeModeEnabled>().Unsubscribe(RelativeModeChanged);
                }

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
