/*
 * Presents one input channel's processing controls (name, mute, polarity, gain, delay and group
 * membership) by wrapping the device entities picked from the channel's model and re-raising their
 * changes as bindable properties. Entity and group-contribution changes arrive through event
 * handlers that pass through SafeGuiInvoker before notifying bindings. User edits go through the
 * Apply* methods. When the channel is part of a multi-channel selection, these methods write to
 * every cached selected channel instead of only this one. Selection and relative-mode messages
 * come from the Prism event aggregator and set the multi-select state. Dispose detaches every
 * handler attached in the constructor.
 */
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Practices.ServiceLocation;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Daltetia.Branding;
using Daltetia.Core.Behaviors;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Session;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;
using Daltetia.TuneDriveModules.Explorer.Module.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    internal sealed class InputDspViewModel : InputChannelViewModelBase, IChannelSelectable
    {
        private readonly InputDelayTime _delayTimeSubject;
        private readonly DelayTimeDisplayConverter _displayDelayTimeConverter;
        private readonly InputGain _gainSubject;
        private readonly InputHideDelay _hideDelay;
        private readonly InputHideGain _hideGain;
        private readonly InputHidePolarity _hidePolarity;
        private readonly DelegateCommand _loadedCommand;
        private readonly InputMute _mute;
        private readonly Muteall _muteAll;
        private readonly BandInfoPath _nameSubject;
        private readonly InputPolarity _polaritySubject;
        private readonly ISmoothedMeterLevel _smoothedGainMeter;
        private readonly DelegateCommand _unloadedCommand;
        private string _displayDelayTime;
        private GroupViewModel _groupContext;
        private string _groupsDelayTime;
        private bool _isAddingToGroup;
        private bool _isAnyGroupMuted;
        private bool _isGroupMember;
        private bool _isGroupSelected;
        private bool _isRemovingFromGroup;
        private bool _isSelectable;
        private bool _isSelected;
        private bool _isDisposed;
        private bool _relativeGainLimited;
        private bool _isRelativeMode;
        private bool _isCurrentlyInMultiSelectMode;
        private double _preParsedGain;
        private readonly IEventAggregator _eventAggregator;
        private IRelativeDeadbandObserver<RelativeGainDeadband> _relativeGainDeadbandObserver;
        private InputChannelEqThumbnailCurveViewModel _eqThumbnail;
        private InputChannelXoverThumbnailCurveViewModel _xoverThumbnail;

        /// <summary>
        /// Entities of every channel in the current multi-selection, rebuilt as a whole on each
        /// selection message and reset to empty arrays when the selection ends, so the Apply*
        /// methods can always check Count without a null test.
        /// </summary>
        private IReadOnlyList<InputMute> _multiSelectedMutes = Array.Empty<InputMute>();
        private IReadOnlyList<InputGain> _multiSelectedGains = Array.Empty<InputGain>();
        private IReadOnlyList<InputPolarity> _multiSelectedPolarities = Array.Empty<InputPolarity>();
        private IReadOnlyList<InputDelayTime> _multiSelectedDelays = Array.Empty<InputDelayTime>();

        /// <summary>
        /// Each entity is fetched from the channel's value set and subscribed here. Dispose removes
        /// the same handlers, so anything added here needs a matching removal there.
        /// </summary>
        public InputDspViewModel(DriveModuleViewModelBase parent, DriveModule module,
            ISmoothedMeterLevel smoothedGainMeter, IInputDspModel subject, Muteall muteAll, IEventAggregator eventAggregator)
            : base(parent, module, (IDevice)subject.Device)
        {
            _smoothedGainMeter = smoothedGainMeter;
            _eventAggregator = eventAggregator;
            _loadedCommand = new DelegateCommand(() => { });
            _unloadedCommand = new DelegateCommand(() => { });
            var provider = new EntityPickerProvider(subject.Values);
            // Name
            _nameSubject = provider.FetchOne<BandInfoPath>();
            // The name constraint's upper bound becomes the text length limit, truncated by the
            // int cast (for example, 16.0 becomes 16).
            var namingLegalRange = (EntityLegalRange)_nameSubject.Contraints;
            MaxNameLength = (int)namingLegalRange.RealUpper;
            _nameSubject.PropertyChanged += NameSubject_PropertyChanged;
            // Mute
            _mute = provider.FetchOne<InputMute>();
            _mute.PropertyChanged += Mute_PropertyChanged;
            _muteAll = muteAll;
            _muteAll.PropertyChanged += MuteAll_PropertyChanged;
            // Hide Polarity
            _hidePolarity = provider.FetchOne<InputHidePolarity>();
            _hidePolarity.PropertyChanged += HidePolarity_PropertyChanged;
            // Hide Gain
            _hideGain = provider.FetchOne<InputHideGain>();
            _hideGain.PropertyChanged += HideGain_PropertyChanged;
            // Hide Delay
            _hideDelay = provider.FetchOne<InputHideDelay>();
            _hideDelay.PropertyChanged += HideDelay_PropertyChanged;
            // Polarity
            _polaritySubject = provider.FetchOne<InputPolarity>();
            _polaritySubject.PropertyChanged += PolaritySubject_PropertyChanged;
            // Gain
            _gainSubject = provider.FetchOne<InputGain>();
            _gainSubject.PropertyChanged += GainSubject_PropertyChanged;
            GainDialCursor = new DoubleDialCursorProvider(_gainSubject.QuantisedValues, () => _gainSubject.Value, ApplyGain);
            // Positions the dial cursor on the entity's current value so that the first render
            // matches the device.
            GainDialCursor.Situate();
            var meterConfig = new GainMeterDisplayConfiguration();
            MinGainMeterLevel = meterConfig.Minimum;
            // The meter runs from the configured minimum up to a fixed top of 0.
            MaxGainMeterLevel = 0;
            // Groups
            module.GroupContribution.Contributing += Contribution_Contributing;
            module.GroupContribution.DelayChanged += Contribution_DelayChanged;
            module.GroupContribution.GainChanged += Contribution_GainChanged;
            module.GroupContribution.MuteChanged += Contribution_MuteChanged;
            module.GroupContribution.Withdrawn += Contribution_Withdrawn;
            // Seeds the group state from the contribution's current values, because its events
            // only report later changes.
            IsAnyGroupMuted = module.GroupContribution.IsMuted;
            IsGroupsContributing = module.GroupContribution.IsContributing;
            GroupsGain = module.GroupContribution.Gain;
            // Both group commands are disabled while membership is unbound or while an add or
            // remove is still pending. The IsAddingToGroup and IsRemovingFromGroup setters
            // re-query these predicates.
            AddToGroupCommand = new DelegateCommand(AddToGroup, () => (module.GroupMembership?.IsBound ?? false) && !IsRemovingFromGroup && !IsAddingToGroup);
            RemoveFromGroupCommand = new DelegateCommand(RemoveFromGroup, () => (module.GroupMembership?.IsBound ?? false) && !IsRemovingFromGroup && !IsAddingToGroup);
            // Delay
            _displayDelayTimeConverter = new DelayTimeDisplayConverter();
            _delayTimeSubject = provider.FetchOne<InputDelayTime>();
            DelayTimeCursor = new DoubleDialCursorProvider(_delayTimeSubject.QuantisedValues, () => _delayTimeSubject.Value, ApplyDelayTime);
            DelayTimeCursor.Situate();
            _delayTimeSubject.PropertyChanged += DelayTimeSubject_PropertyChanged;
            // The cursor is placed before this first conversion, and the handler is already
            // attached, so later device changes keep the display text in step.
            RefreshDisplayDelayTime();
            GroupsDelayTime = string.Format("{0}ms", module.GroupContribution.DelayTime);
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;
            DeviceBrandId = module.SourceDevice.DeviceInfo.OemBrandId;
            _eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(MultiInputChannelsSelectedChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(NoInputChannelSelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<InputChannelSelectedEvent>().Subscribe(SingleInputChannelSelected, ThreadOption.UIThread);
            // The extra true argument keeps a strong reference to this handler in Prism. The
            // Unsubscribe call in Dispose is what releases it.
            _eventAggregator.GetEvent<RelativeModeEnabled>().Subscribe(RelativeModeChanged, ThreadOption.UIThread, true);
        }

        public ISmoothedMeterLevel SmoothedMeterLevel => _smoothedGainMeter;

        private void NoInputChannelSelected()
        {
            ClearMultiSelectedEntities();
            IsCurrentlyInMultiSelectMode = false;
        }

        private void SingleInputChannelSelected(InputChannelSelectedEventPayload payload)
        {
            ClearMultiSelectedEntities();
            IsCurrentlyInMultiSelectMode = false;
        }

        /// <summary>
        /// Handles a multi-channel selection. If this channel is not among the selected inputs, it
        /// leaves multi-select. Otherwise it caches all the selected channels' entities and
        /// switches to the deadband observer paired with this channel.
        /// </summary>
        private void MultiInputChannelsSelectedChanged(IEnumerable<Tuple<IInputChannel, IRelativeDeadbandObserver<RelativeGainDeadband>>> devices)
        {
            var selected = devices.ToList();
            var own = selected.FirstOrDefault(t => t.Item1 == Module.Input);
            if (own == null)
            {
                ClearMultiSelectedEntities();
                IsCurrentlyInMultiSelectMode = false;
                return;
            }

            // Multi-select is switched on before the observer is attached. Only the false
            // transition of IsCurrentlyInMultiSelectMode unsubscribes, so the new observer is not
            // removed.
            CacheMultiSelectedEntities(selected.Select(t => t.Item1));
            IsCurrentlyInMultiSelectMode = true;

            // Drops any previous observer first, so that repeated selection messages do not stack
            // RelativeDeadbandChanged handlers.
            UnsubscribeRelativeGainDeadbandObserver();
            var observer = own.Item2;
            if (observer != null)
            {
                _relativeGainDeadbandObserver = observer;
                _relativeGainDeadbandObserver.RelativeDeadbandChanged += RelativeGainLimitChanged;
            }
        }

        /// <summary>
        /// Builds four parallel lists, one entry per selected channel that is an IInputDspModel.
        /// Channels of any other type are skipped silently, so the lists can be shorter than the
        /// selection.
        /// </summary>
        private void CacheMultiSelectedEntities(IEnumerable<IInputChannel> channels)
        {
            var mutes = new List<InputMute>();
            var gains = new List<InputGain>();
            var polarities = new List<InputPolarity>();
            var delays = new List<InputDelayTime>();

            foreach (var channel in channels)
            {
                var dsp = channel as IInputDspModel;
                if (dsp == null) continue;
                var p = new EntityPickerProvider(dsp.Values);
                mutes.Add(p.FetchOne<InputMute>());
                gains.Add(p.FetchOne<InputGain>());
                polarities.Add(p.FetchOne<InputPolarity>());
                delays.Add(p.FetchOne<InputDelayTime>());
            }

            // The lists are assigned only after they are fully built, so the Apply* methods never
            // see a partly filled cache.
            _multiSelectedMutes = mutes;
            _multiSelectedGains = gains;
            _multiSelectedPolarities = polarities;
            _multiSelectedDelays = delays;
        }

        private void ClearMultiSelectedEntities()
        {
            _multiSelectedMutes = Array.Empty<InputMute>();
            _multiSelectedGains = Array.Empty<InputGain>();
            _multiSelectedPolarities = Array.Empty<InputPolarity>();
            _multiSelectedDelays = Array.Empty<InputDelayTime>();
        }

        // If we're in multi-selection mode and we have cached entities for the selected channels,
        // apply the change to every cached channel. Otherwise apply directly.
        private void ApplyGain(double value)
        {
            // An empty cache (for example, a selection with no IInputDspModel channels) falls
            // through to a single-channel write.
            if (_isCurrentlyInMultiSelectMode && _multiSelectedGains.Count > 0)
            {
                if (_isRelativeMode)
                {
                    // Apply a relative change to every member. Compute delta from our own baseline.
                    var delta = value - _gainSubject.Value;
                    // Nothing is written when the dial reports the value this channel already has.
                    if (delta == 0) return;
                    foreach (var entity in _multiSelectedGains)
                        entity.Value = entity.Value + delta;
                }
                else
                {
                    // In absolute mode every selected channel is set to the same value, which
                    // discards any previous offsets between them.
                    foreach (var entity in _multiSelectedGains)
                        entity.Value = value;
                }
                return;
            }

            _gainSubject.Value = value;
        }

        /// <summary>
        /// Delay, mute and polarity have no relative mode. In multi-select they copy the same value
        /// to every cached channel.
        /// </summary>
        private void ApplyDelayTime(double value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedDelays.Count > 0)
            {
                foreach (var entity in _multiSelectedDelays)
                    entity.Value = value;
                return;
            }

            _delayTimeSubject.Value = value;
        }

        private void ApplyMute(bool value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedMutes.Count > 0)
            {
                foreach (var entity in _multiSelectedMutes)
                    entity.Value = value;
                return;
            }

            _mute.Value = value;
        }

        private void ApplyPolarity(bool value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedPolarities.Count > 0)
            {
                foreach (var entity in _multiSelectedPolarities)
                    entity.Value = value;
                return;
            }

            _polaritySubject.Value = value;
        }

        private void RelativeModeChanged(bool e)
        {
            IsRelativeMode = e;
        }

        /// <summary>
        /// The deadband observer reports whether relative gain changes are currently limited,
        /// together with the gain value before parsing. Both are exposed for binding.
        /// </summary>
        private void RelativeGainLimitChanged(object sender, RelativeGainDeadband e)
        {
            RelativeGainLimited = e.RelativeGainDeadbandEnabled;
            PreParsedGain = e.PreParsedGain;
        }

        public ICommand AddToGroupCommand { get; }

        public DoubleDialCursorProvider DelayTimeCursor { get; }

        public string DisplayDelayTime
        {
            get => _displayDelayTime;
            // Parses the user's text in the session's delay units into milliseconds and applies
            // that. It then stores the milliseconds rendered back in the session units, so the
            // displayed text is the converter's form rather than the raw input.
            set
            {
                var ms = _displayDelayTimeConverter.ConvertToMilliseconds(value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature);
                ApplyDelayTime(ms);
                SetProperty(ref _displayDelayTime, 
                    _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(ms, CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature));
            }
        }

        public double Gain
        {
            // Rounded to one decimal for display only; the entity keeps full precision. Example:
            // -3.46 is shown as -3.5.
            get => System.Math.Round(_gainSubject.Value, 1);
            set => ApplyGain(value);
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

        public bool IsCurrentlyInMultiSelectMode
        {
            get => _isCurrentlyInMultiSelectMode;
            // Ignores repeated values. On leaving multi-select it detaches the deadband observer.
            // Every real transition clears RelativeGainLimited, so a limit from the previous
            // selection is not shown.
            set
            {
                if (_isCurrentlyInMultiSelectMode == value) return;
                if (!value) UnsubscribeRelativeGainDeadbandObserver();
                _isCurrentlyInMultiSelectMode = value;
                RelativeGainLimited = false;
                RaisePropertyChanged();
            }
        }

        public DoubleDialCursorProvider GainDialCursor { get; }

        public GroupViewModel GroupContext
        {
            get => _groupContext;
            // A null assignment always clears the pending add and remove flags, even when the
            // context was already null, because this runs before the equality check.
            set
            {
                if (value == null)
                {
                    IsAddingToGroup = false;
                    IsRemovingFromGroup = false;
                }
                if (_groupContext == value) return;
                // The previous group stops notifying this channel and is closed before it is
                // replaced.
                if (_groupContext != null)
                {
                    _groupContext.Subject.ChannelAdded -= GroupContext_ChannelAdded;
                    _groupContext.Subject.ChannelRemoved -= GroupContext_ChannelRemoved;
                    _groupContext.IsOpen = false;
                }
                _groupContext = value;
                // IsGroupSelected's setter clears IsSelected when a group is chosen.
                IsGroupSelected = _groupContext != null;
                if (value != null)
                {
                    _groupContext.Subject.ChannelAdded += GroupContext_ChannelAdded;
                    _groupContext.Subject.ChannelRemoved += GroupContext_ChannelRemoved;
                    // Membership is read directly for the new group. Later changes come through
                    // the ChannelAdded and ChannelRemoved handlers.
                    IsGroupMember = Module.GroupMembership.IsMember(_groupContext.GroupNumber);
                    IsAddingToGroup = false;
                    IsRemovingFromGroup = false;
                    RaisePropertyChanged(nameof(MuteState));
                    RaisePropertyChanged(nameof(GroupContext));
                }
                else
                {
                    IsGroupMember = false;
                    RaisePropertyChanged(nameof(GroupContext));
                }
            }
        }

        public string GroupsDelayTime
        {
            get => _groupsDelayTime;
            // The incoming text is expected to be in milliseconds with an "ms" suffix. It is
            // parsed and rendered again in the session's units, so callers pass the raw group
            // delay, not display text.
            private set
            {
                var ms = _displayDelayTimeConverter.ConvertToMilliseconds(value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature);
                SetProperty(ref _groupsDelayTime, _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(ms,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature));
            }
        }

        /// <summary>
        /// The private setter raises no notification, so Contribution_GainChanged raises it by
        /// hand.
        /// </summary>
        public double GroupsGain { get; private set; }

        public bool IsAddingToGroup
        {
            get => _isAddingToGroup;
            private set
            {
                // SetProperty returns true only on a real change, so command re-queries happen
                // only when the pending state actually flips.
                if (SetProperty(ref _isAddingToGroup, value))
                    RaiseGroupCommandsCanExecuteChanged();
            }
        }

        private void RaiseGroupCommandsCanExecuteChanged()
        {
            (AddToGroupCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            (RemoveFromGroupCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }

        public bool IsAnyGroupMuted
        {
            get => _isAnyGroupMuted;
            private set
            {
                if (_isAnyGroupMuted == value) return;
                _isAnyGroupMuted = value;
                RaisePropertyChanged(nameof(MuteState));
            }
        }

        /// <summary>
        /// Hide flags are passed through as the entity's integer value.
        /// </summary>
        public int IsDelayHidden => _hideDelay.Value;
        public int IsGainHidden => _hideGain.Value;

        public bool IsGroupMember
        {
            get => _isGroupMember;
            private set => SetProperty(ref _isGroupMember, value);
        }

        public bool IsGroupSelected
        {
            get => _isGroupSelected;
            private set
            {
                SetProperty(ref _isGroupSelected, value);
                // Group selection and channel selection are kept mutually exclusive; setting
                // IsSelected does not clear the group side.
                if (value && IsSelected) IsSelected = false;
            }
        }

        public bool IsMuted
        {
            get => _mute.Value;
            set => ApplyMute(value);
        }

        public int IsPolarityHidden => _hidePolarity.Value;

        public bool IsRemovingFromGroup
        {
            get => _isRemovingFromGroup;
            private set
            {
                if (SetProperty(ref _isRemovingFromGroup, value))
                    RaiseGroupCommandsCanExecuteChanged();
            }
        }

        public bool IsSelectable
        {
            get => _isSelectable;
            set => SetProperty(ref _isSelectable, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public ICommand LoadedCommand => _loadedCommand;
        public double MaxGainMeterLevel { get; }
        public int MaxNameLength { get; }
        public double MinGainMeterLevel { get; }

        /// <summary>
        /// A channel's own mute takes priority over group mute. Example: a muted channel in a muted
        /// group shows StandardMuteOn, and an unmuted channel in a muted group shows GroupMute.
        /// </summary>
        public MuteState MuteState =>
            IsMuted ? MuteState.StandardMuteOn
                    : IsAnyGroupMuted ? MuteState.GroupMute
                                      : MuteState.StandardMuteOff;

        public string Name
        {
            get => _nameSubject.Value;
            set => _nameSubject.Value = value;
        }

        public bool Polarity
        {
            get => _polaritySubject.Value;
            set => ApplyPolarity(value);
        }

        public ICommand RemoveFromGroupCommand { get; }
        public ICommand SettingsCommand { get; set; }
        public string DeviceBrandId { get; }
        public ICommand UnLoadedCommand => _unloadedCommand;

        /// <summary>
        /// Sets the pending flag before sending the request. The flag and the disabled commands
        /// stay in place until a ChannelAdded or ChannelRemoved event names this channel, or until
        /// the group context changes.
        /// </summary>
        private void AddToGroup()
        {
            if (GroupContext == null || Module.GroupMembership?.IsBound != true)
                return;
            IsAddingToGroup = true;
            IsRemovingFromGroup = false;
            Module.GroupMembership.Add(GroupContext.GroupNumber);
        }

        private void Contribution_Contributing(object sender, EventArgs e)
        {
            // Contribution events are routed through SafeGuiInvoker before changing bound state.
            SafeGuiInvoker.TryInvoke(() => { IsGroupsContributing = true; }, true);
        }

        private void Contribution_DelayChanged(object sender, GroupDelayChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                // Passes raw milliseconds in the suffixed form that the GroupsDelayTime setter
                // parses.
                GroupsDelayTime = string.Format("{0}ms", e.Delay);
            }, true);
        }

        private void Contribution_GainChanged(object sender, GroupGainChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                GroupsGain = e.Gain;
                RaisePropertyChanged(nameof(GroupsGain));
            }, true);
        }

        private void Contribution_MuteChanged(object sender, GroupMuteChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => { IsAnyGroupMuted = e.IsMuted; }, true);
        }

        private void Contribution_Withdrawn(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                IsGroupsContributing = false;
            }, true);
        }

        private void GroupContext_ChannelAdded(object sender, ChannelAddedEventArgs e)
        {
            // Only the pending flags depend on the event naming this channel. Membership is
            // re-read for any channel change in the group.
            if (GroupContext == null) return;
            SafeGuiInvoker.TryInvoke(() =>
            {
                if (Module.Input == e.Channel)
                {
                    IsAddingToGroup = false;
                    IsRemovingFromGroup = false;
                }
                IsGroupMember = GroupContext != null && Module.GroupMembership.IsMember(GroupContext.GroupNumber);
            }, true);
        }

        private void GroupContext_ChannelRemoved(object sender, ChannelRemovedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                if (Module.Input == e.Channel)
                {
                    IsAddingToGroup = false;
                    IsRemovingFromGroup = false;
                }
                IsGroupMember = GroupContext != null && Module.GroupMembership.IsMember(GroupContext.GroupNumber);
            }, true);
        }

        /// <summary>
        /// Captures the context once, so that a context change while the dialog is open still
        /// removes the channel from the group the user chose.
        /// </summary>
        private async void RemoveFromGroup()
        {
            var groupContext = GroupContext;
            if (groupContext == null || Module.GroupMembership?.IsBound != true)
                return;

            // Removing the last member needs confirmation. Any answer other than affirmative
            // cancels before any state changes.
            if (groupContext.Subject.Members.Count == 1)
            {
                var dialogProvider = ServiceLocator.Current.GetInstance<DialogProvider>();
                var result =
                    await dialogProvider.ShowMessageAsync(UxResources.RemoveLastMemberResetDlgHeading,
                        UxResources.RemoveLastMemberResetDlgContent,
                        MessageDialogStyle.AffirmativeAndNegative);
                if (result != MessageDialogResult.Affirmative)
                    return;
            }

            // The pending flag is set only after confirmation, so cancelling the dialog leaves the
            // commands enabled.
            IsRemovingFromGroup = true;
            IsAddingToGroup = false;
            Module.GroupMembership.Remove(groupContext.GroupNumber);
        }

        private void SessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both display strings depend on the units and the temperature passed to the
            // converter, so either setting change re-renders both.
            if (e.PropertyName == nameof(CurrentSessionConfiguration.DelayDisplayUnits)
                || e.PropertyName == nameof(CurrentSessionConfiguration.AmbientTemperature))
            {
                RefreshDisplayDelayTime();
                GroupsDelayTime = string.Format("{0}ms", Module.GroupContribution.DelayTime);
            }
        }

        public InputChannelEqThumbnailCurveViewModel EqThumbnail
        {
            get => _eqThumbnail;
            set => SetProperty(ref _eqThumbnail, value);
        }

        public InputChannelXoverThumbnailCurveViewModel XoverThumbnail
        {
            get => _xoverThumbnail;
            set => SetProperty(ref _xoverThumbnail, value);
        }

        private void PolaritySubject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Polarity)), true);
        }

        private void NameSubject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Name)), true);
        }

        private void MuteAll_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A MuteAll change only re-raises MuteState, whose value is computed from IsMuted and
            // IsAnyGroupMuted.
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(MuteState)), true);
        }

        private void Mute_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                // Both properties are raised because MuteState is derived from IsMuted.
                RaisePropertyChanged(nameof(IsMuted));
                RaisePropertyChanged(nameof(MuteState));
            }, true);
        }

        private void HidePolarity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsPolarityHidden)), true);
        }

        private void HideGain_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsGainHidden)), true);
        }

        private void HideDelay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsDelayHidden)), true);
        }

        private void GainSubject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                // The cursor is re-positioned first so that the dial and the Gain text change
                // together.
                GainDialCursor.Situate();
                RaisePropertyChanged(nameof(Gain));
            }, true);
        }

        private void DelayTimeSubject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                DelayTimeCursor.Situate();
                RefreshDisplayDelayTime();
            }, true);
        }

        /// <summary>
        /// Writes the backing field directly and raises DisplayDelayTime by name. This skips the
        /// setter, which would write the value back to the device.
        /// </summary>
        private void RefreshDisplayDelayTime()
        {
            SetProperty(ref _displayDelayTime, _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(_delayTimeSubject.Value, CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature), nameof(DisplayDelayTime));
        }

        private void UnsubscribeRelativeGainDeadbandObserver()
        {
            // The observer is set to null after unsubscribing, so later calls do nothing.
            if (_relativeGainDeadbandObserver == null) return;
            _relativeGainDeadbandObserver.RelativeDeadbandChanged -= RelativeGainLimitChanged;
            _relativeGainDeadbandObserver = null;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes later calls skip the unsubscription, while base.Dispose still runs on
            // every call.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Handlers are removed through GroupContext, but its setter is not used, so
                    // the group's IsOpen state is left unchanged during disposal.
                    if (GroupContext?.Subject != null)
                    {
                        GroupContext.Subject.ChannelAdded -= GroupContext_ChannelAdded;
                        GroupContext.Subject.ChannelRemoved -= GroupContext_ChannelRemoved;
                    }
                    Module.GroupContribution.Contributing -= Contribution_Contributing;
                    Module.GroupContribution.DelayChanged -= Contribution_DelayChanged;
                    Module.GroupContribution.GainChanged -= Contribution_GainChanged;
                    Module.GroupContribution.MuteChanged -= Contribution_MuteChanged;
                    Module.GroupContribution.Withdrawn -= Contribution_Withdrawn;
                    _nameSubject.PropertyChanged -= NameSubject_PropertyChanged;
                    _mute.PropertyChanged -= Mute_PropertyChanged;
                    _muteAll.PropertyChanged -= MuteAll_PropertyChanged;
                    _hidePolarity.PropertyChanged -= HidePolarity_PropertyChanged;
                    _hideGain.PropertyChanged -= HideGain_PropertyChanged;
                    _hideDelay.PropertyChanged -= HideDelay_PropertyChanged;
                    _polaritySubject.PropertyChanged -= PolaritySubject_PropertyChanged;
                    _gainSubject.PropertyChanged -= GainSubject_PropertyChanged;
                    _delayTimeSubject.PropertyChanged -= DelayTimeSubject_PropertyChanged;
                    CurrentSessionConfiguration.StaticPropertyChanged -= SessionPropertyChanged;
                    UnsubscribeRelativeGainDeadbandObserver();
                    _eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>().Unsubscribe(MultiInputChannelsSelectedChanged);
                    _eventAggregator.GetEvent<InputChannelSelectedEvent>().Unsubscribe(SingleInputChannelSelected);
                    _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Unsubscribe(NoInputChannelSelected);
                    _eventAggregator.GetEvent<RelativeModeEnabled>().Unsubscribe(RelativeModeChanged);
                }
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
