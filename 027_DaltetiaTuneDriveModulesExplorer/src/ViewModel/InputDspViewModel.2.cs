/*
 * View model for one drive module's input channel. It picks the name, mute, polarity, gain, delay
 * and hide-flag entities out of the channel's value set, exposes them as bindable properties and
 * dial cursors, and re-raises property changes whenever an entity reports one. Writes from the UI
 * go through the Apply methods. Each one writes this channel's own entity or, while a
 * multi-selection containing this channel is active, every cached entity of the selected channels.
 * Selection state arrives through Prism event-aggregator events, group state through events on the
 * module and the current GroupContext, and delay display settings through the static session
 * configuration; Dispose detaches every one of these handlers again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Session;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    /// <summary>
    /// Sealed input-channel view model exposing IsSelectable and IsSelected; IsSelected is cleared
    /// whenever a group becomes selected, see IsGroupSelected.
    /// </summary>
    internal sealed class InputDspViewModel : InputChannelViewModelBase, IChannelSelectable
    {
        private readonly InputDelayTime _delayTimeSubject;
        private readonly DelayTimeDisplayConverter _displayDelayTimeConverter;
        private readonly InputGain _gainSubject;
        private readonly InputHideDelay _hideDelay;
        private readonly InputHideGain _hideGain;
        private readonly InputHidePolarity _hidePolarity;
        private readonly DelegateCommand _loadedCommand;
        /// <summary>
        /// Mute entity of this channel; its change events refresh both IsMuted and MuteState.
        /// </summary>
        private readonly InputMute _mutley;
        /// <summary>
        /// Mute-all object supplied by the caller rather than picked from this channel's values;
        /// only its change notification is used, to refresh MuteState.
        /// </summary>
        private readonly Muteall _mutleyAll;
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

        /// <summary>
        /// Set from the relative deadband observer while in multi-select, and reset to false every
        /// time multi-select mode toggles.
        /// </summary>
        private bool _relativeGainLimited;
        /// <summary>
        /// Mirrors the RelativeModeEnabled event and decides between offset and absolute gain
        /// writes in ApplyGain.
        /// </summary>
        private bool _isRelativeMode;
        private bool _isCurrentlyInMultiSelectMode;
        private double _preParsedGain;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Observer taken from the multi-selection payload entry for this channel; at most one is
        /// attached at a time, and only while multi-select mode is on.
        /// </summary>
        private IRelativeDeadbandObserver<RelativeGainDeadband> _relativeGainDeadbandObserver;
        private InputChannelEqThumbnailCurveViewModel _eqThumbnail;
        private InputChannelXoverThumbnailCurveViewModel _xoverThumbnail;

        // Multi-select caches — resolved once per selection event, reused on every slider commit.
        private IReadOnlyList<InputMute> _multiSelectedMutes = Array.Empty<InputMute>();
        /// <summary>
        /// The four caches are filled together, one entry per selected DSP channel, so they share
        /// order and count; they start as and return to empty arrays, so the Count checks never
        /// meet null.
        /// </summary>
        private IReadOnlyList<InputGain> _multiSelectedGains = Array.Empty<InputGain>();
        private IReadOnlyList<InputPolarity> _multiSelectedPolarities = Array.Empty<InputPolarity>();
        private IReadOnlyList<InputDelayTime> _multiSelectedDelays = Array.Empty<InputDelayTime>();

        /// <summary>
        /// Aggregator subscriptions come last, after every field their handlers read has been
        /// assigned.
        /// </summary>
        public InputDspViewModel(
            DriveModuleViewModelBase parent,
            DriveModule module,
            ISmoothedMeterLevel smoothedGainMeter,
            IInputDspModel subject,
            Muteall muteAll,
            IEventAggregator eventAggregator)
            : base(parent, module, subject.Device)
        {
            _smoothedGainMeter = smoothedGainMeter;
            _eventAggregator = eventAggregator;

            _loadedCommand = new DelegateCommand(() => { });
            _unloadedCommand = new DelegateCommand(() => { });

            // One picker over this channel's values serves every FetchOne call below;
            // CacheMultiSelectedEntities builds the same kind of picker for each selected channel.
            var subjectPicker = new EntityPickerProvider(subject.Values);

            _nameSubject = subjectPicker.FetchOne<BandInfoPath>();
            // The name length limit is the upper bound of the name entity's legal range cast to
            // int, so a bound of 31.9 becomes 31; the constraint must be an EntityLegalRange or
            // the cast throws.
            MaxNameLength = (int)((EntityLegalRange)_nameSubject.Contraints).RealUpper;
            _nameSubject.PropertyChanged += NameSubject_PropertyChanged;

            _mutley = subjectPicker.FetchOne<InputMute>();
            _mutley.PropertyChanged += Mutley_PropertyChanged;

            _mutleyAll = muteAll;
            _mutleyAll.PropertyChanged += MutleyAll_PropertyChanged;

            _hidePolarity = subjectPicker.FetchOne<InputHidePolarity>();
            _hidePolarity.PropertyChanged += HidePolarity_PropertyChanged;

            _hideGain = subjectPicker.FetchOne<InputHideGain>();
            _hideGain.PropertyChanged += HideGain_PropertyChanged;

            _hideDelay = subjectPicker.FetchOne<InputHideDelay>();
            _hideDelay.PropertyChanged += HideDelay_PropertyChanged;

            _polaritySubject = subjectPicker.FetchOne<InputPolarity>();
            _polaritySubject.PropertyChanged += PolaritySubject_PropertyChanged;

            _gainSubject = subjectPicker.FetchOne<InputGain>();
            _gainSubject.PropertyChanged += GainSubject_PropertyChanged;

            // The gain dial reads the live entity value through the lambda and writes through
            // ApplyGain, so turning it honours multi-select and relative mode; Situate places the
            // cursor at the current value before any change arrives.
            GainDialCursor = new DoubleDialCursorProvider(_gainSubject.QuantisedValues, () => _gainSubject.Value, ApplyGain);
            GainDialCursor.Situate(_gainSubject.Value);

            var configuration = new GainMeterDisplayConfiguration();
            // The gain meter spans from the configured minimum up to a fixed top of 0.0.
            MinGainMeterLevel = configuration.Minimum;
            MaxGainMeterLevel = 0.0;

            // These module events drive IsGroupsContributing, GroupsDelayTime, GroupsGain and
            // IsAnyGroupMuted through the Contribution handlers below.
            module.GroupContribution.Contributing += Contribution_Contributing;
            module.GroupContribution.DelayChanged += Contribution_DelayChanged;
            module.GroupContribution.GainChanged += Contribution_GainChanged;
            module.GroupContribution.MuteChanged += Contribution_MuteChanged;
            module.GroupContribution.Withdrawn += Contribution_Withdrawn;

            // Seed UI state from the current snapshot (the owner may already be contributing).
            IsAnyGroupMuted = module.GroupContribution.IsMuted;
            IsGroupsContributing = module.GroupContribution.IsContributing;
            // Assigned directly without a change notification; later updates raise one in
            // Contribution_GainChanged.
            GroupsGain = module.GroupContribution.Gain;

            // Both group commands are disabled while an add or remove is pending. ObservesProperty
            // re-evaluates CanExecute whenever either flag changes. The flags are cleared when the
            // group reports a channel change for this input or when GroupContext changes.
            AddToGroupCommand = new DelegateCommand(AddToGroup, () => !IsRemovingFromGroup && !IsAddingToGroup)
                .ObservesProperty(() => IsRemovingFromGroup)
                .ObservesProperty(() => IsAddingToGroup);

            RemoveFromGroupCommand = new DelegateCommand(RemoveFromGroup, () => !IsRemovingFromGroup && !IsAddingToGroup)
                .ObservesProperty(() => IsRemovingFromGroup)
                .ObservesProperty(() => IsAddingToGroup);

            // The converter must exist before RefreshDisplayDelayTime and the GroupsDelayTime
            // setter run below, since both call it.
            _displayDelayTimeConverter = new DelayTimeDisplayConverter();

            _delayTimeSubject = subjectPicker.FetchOne<InputDelayTime>();
            
            // Like the gain dial, the delay dial writes through ApplyDelayTime so multi-selected
            // channels follow.
            DelayTimeCursor = new DoubleDialCursorProvider(_delayTimeSubject.QuantisedValues, () => _delayTimeSubject.Value, ApplyDelayTime);

            DelayTimeCursor.Situate();

            // Subscribed only after DelayTimeCursor exists, because the handler calls
            // DelayTimeCursor.Situate.
            _delayTimeSubject.PropertyChanged += DelayTimeSubject_PropertyChanged;

            RefreshDisplayDelayTime();

            // The group delay is passed as a millisecond string; the setter parses it back and
            // re-renders it in the session's display units.
            GroupsDelayTime = $"{module.GroupContribution.DelayTime}ms";

            // Static event, so it must be detached in Dispose or the session configuration keeps
            // this instance reachable.
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;

            DeviceBrandId = module.SourceDevice.DeviceInfo.OemBrandId;

            // ThreadOption.UIThread makes Prism deliver on the UI thread; these three selection
            // subscriptions use Prism's default weak subscriber reference.
            _eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>()
                            .Subscribe(MultiInputChannelsSelectedChanged, ThreadOption.UIThread);

            _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>()
                            .Subscribe(NoInputChannelSelected, ThreadOption.UIThread);

            _eventAggregator.GetEvent<InputChannelSelectedEvent>()
                            .Subscribe(SingleInputChannelSelected, ThreadOption.UIThread);

            // keepSubscriberReferenceAlive makes Prism hold a strong reference, so the Unsubscribe
            // in Dispose is what releases this view model from the event.
            _eventAggregator.GetEvent<RelativeModeEnabled>()
                            .Subscribe(RelativeModeChanged, ThreadOption.UIThread, keepSubscriberReferenceAlive: true);
        }

        public ISmoothedMeterLevel SmoothedMeterLevel => _smoothedGainMeter;

        /// <summary>
        /// Drops the cached entities and leaves multi-select mode, which also detaches the deadband
        /// observer through the IsCurrentlyInMultiSelectMode setter.
        /// </summary>
        private void NoInputChannelSelected()
        {
            ClearMultiSelectedEntities();
            IsCurrentlyInMultiSelectMode = false;
        }

        /// <summary>
        /// Any single-channel selection ends multi-select for this view model, whichever channel
        /// the payload names.
        /// </summary>
        private void SingleInputChannelSelected(InputChannelSelectedEventPayload payload)
        {
            ClearMultiSelectedEntities();
            IsCurrentlyInMultiSelectMode = false;
        }

        /// <summary>
        /// Every subscribed view model receives each multi-selection; only those whose Module.Input
        /// is among the selected channels enter multi-select mode, while the rest clear their
        /// caches and leave it.
        /// </summary>
        private void MultiInputChannelsSelectedChanged(IEnumerable<Tuple<IInputChannel, IRelativeDeadbandObserver<RelativeGainDeadband>>> devices)
        {
            // Materialised once because the sequence is searched here and then enumerated again
            // for caching.
            var materialisedDevices = devices.ToList();

            var self = materialisedDevices.FirstOrDefault(t => t.Item1 == Module.Input);
            if (self == null)
            {
                ClearMultiSelectedEntities();
                IsCurrentlyInMultiSelectMode = false;
                return;
            }

            // Stash entity references for fast reuse on slider commits
            CacheMultiSelectedEntities(materialisedDevices.Select(t => t.Item1));

            // The mode is set before the observer is attached: a false-to-true switch resets
            // RelativeGainLimited, and a later deadband event from the new observer can then set
            // it again.
            IsCurrentlyInMultiSelectMode = true;

            // The previous observer is always detached first, so repeated selection events never
            // leave two attached; if the payload has no observer for this channel, none stays
            // attached.
            UnsubscribeRelativeGainDeadbandObserver();
            var observer = self.Item2;
            if (observer == null) return;

            _relativeGainDeadbandObserver = observer;
            _relativeGainDeadbandObserver.RelativeDeadbandChanged += RelativeGainLimitChanged;
        }

        /// <summary>
        /// Channels that are not IInputDspModel are skipped, so the caches can be shorter than the
        /// selection. Writes through these entities in the Apply methods set the selected channels'
        /// values.
        /// </summary>
        private void CacheMultiSelectedEntities(IEnumerable<IInputChannel> channels)
        {
            var mutes     = new List<InputMute>();
            var gains     = new List<InputGain>();
            var pols      = new List<InputPolarity>();
            var delays    = new List<InputDelayTime>();

            foreach (var channel in channels)
            {
                if (!(channel is IInputDspModel inputDsp))
                    continue;

                var picker = new EntityPickerProvider(inputDsp.Values);

                mutes.Add(picker.FetchOne<InputMute>());
                gains.Add(picker.FetchOne<InputGain>());
                pols .Add(picker.FetchOne<InputPolarity>());
                delays.Add(picker.FetchOne<InputDelayTime>());
            }

            // The fields are replaced only after all four lists are complete, keeping them
            // index-aligned: entry i of each list comes from the same channel.
            _multiSelectedMutes     = mutes;
            _multiSelectedGains     = gains;
            _multiSelectedPolarities= pols;
            _multiSelectedDelays    = delays;
        }

        private void ClearMultiSelectedEntities()
        {
            _multiSelectedMutes     = Array.Empty<InputMute>();
            _multiSelectedGains     = Array.Empty<InputGain>();
            _multiSelectedPolarities= Array.Empty<InputPolarity>();
            _multiSelectedDelays    = Array.Empty<InputDelayTime>();
        }
        
        /// <summary>
        /// Relative mode measures the delta against this channel's own gain. For example, with it
        /// at -6.0 and the dial moved to -3.0, the delta is 3.0, so a selected channel at -10.0
        /// becomes -7.0. In absolute mode every cached gain becomes -3.0. Outside multi-select, or
        /// with an empty cache, only this channel's gain is written.
        /// </summary>
        private void ApplyGain(double value)
        {
            if (_isCurrentlyInMultiSelectMode &&_multiSelectedGains.Count > 0)
            {
                // If we're in a relative mode, calculate the gain offset and apply it to all the gains in the selection.
                // Otherwise the same value is applied to all gains.
                if (_isRelativeMode)
                {
                    double delta = value - _gainSubject.Value;
                    // A zero delta writes nothing, so re-committing the same dial value leaves the
                    // selection untouched.
                    if (delta == 0) return;
                    foreach (var g in _multiSelectedGains) g.Value += delta;
                }
                else
                {
                    foreach (var g in _multiSelectedGains) g.Value = value;
                }
            }
            else
            {
                _gainSubject.Value = value;
            }
        }

        /// <summary>
        /// Delay, mute and polarity have no relative mode: in multi-select every cached entity
        /// receives the same value.
        /// </summary>
        private void ApplyDelayTime(double value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedDelays.Count > 0)
            {
                foreach (var d in _multiSelectedDelays) d.Value = value;
            }
            else
            {
                _delayTimeSubject.Value = value;
            }
        }

        /// <summary>
        /// Reached from the IsMuted setter; the notification back comes from the entity's change
        /// event, not from here.
        /// </summary>
        private void ApplyMute(bool value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedMutes.Count > 0)
            {
                foreach (var m in _multiSelectedMutes) m.Value = value;
            }
            else
            {
                _mutley.Value = value;
            }
        }

        /// <summary>
        /// Reached from the Polarity setter, with the same branching as ApplyMute.
        /// </summary>
        private void ApplyPolarity(bool value)
        {
            if (_isCurrentlyInMultiSelectMode && _multiSelectedPolarities.Count > 0)
            {
                foreach (var p in _multiSelectedPolarities) p.Value = value;
            }
            else
            {
                _polaritySubject.Value = value;
            }
        }
        
        /// <summary>
        /// Runs on the UI thread through the RelativeModeEnabled subscription.
        /// </summary>
        private void RelativeModeChanged(bool e) => IsRelativeMode = e;

        /// <summary>
        /// Raised by the observer attached in MultiInputChannelsSelectedChanged; copies the
        /// deadband flag and the gain value carried with it into bindable properties.
        /// </summary>
        private void RelativeGainLimitChanged(object sender, RelativeGainDeadband e)
        {
            RelativeGainLimited = e.RelativeGainDeadbandEnabled;
            PreParsedGain       = e.PreParsedGain;
        }

        public ICommand AddToGroupCommand { get; }

        public DoubleDialCursorProvider DelayTimeCursor { get; }

        /// <summary>
        /// Setting treats the text as a value in the session's delay units, converts it to
        /// milliseconds and applies it. It then stores those milliseconds re-rendered in the same
        /// units, so the bound text shows the converter's form rather than what was typed.
        /// </summary>
        public string DisplayDelayTime
        {
            get => _displayDelayTime;
            set
            {
                var ms = _displayDelayTimeConverter.ConvertToMilliseconds(
                    value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature);

                ApplyDelayTime(ms);

                SetProperty(
                    ref _displayDelayTime,
                    _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(
                        ms,
                        CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                        CurrentSessionConfiguration.AmbientTemperature));
            }
        }

        /// <summary>
        /// Reads round to one decimal place, so -3.46 reads as -3.5, while writes pass unrounded to
        /// ApplyGain.
        /// </summary>
        public double Gain
        {
            get => Math.Round(_gainSubject.Value, 1);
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

        /// <summary>
        /// Does nothing when the value is unchanged; otherwise it clears RelativeGainLimited, and
        /// leaving the mode also detaches the deadband observer so its events stop updating this
        /// view model.
        /// </summary>
        public bool IsCurrentlyInMultiSelectMode
        {
            get => _isCurrentlyInMultiSelectMode;
            set
            {
                if (_isCurrentlyInMultiSelectMode == value) return;

                if (!value) UnsubscribeRelativeGainDeadbandObserver();

                _isCurrentlyInMultiSelectMode = value;
                RelativeGainLimited           = false;
                RaisePropertyChanged(nameof(IsCurrentlyInMultiSelectMode));
            }
        }

        public DoubleDialCursorProvider GainDialCursor { get; }

        /// <summary>
        /// Setting null always clears the pending add and remove flags, even when the context was
        /// already null. A real change detaches the old group's channel events and sets its IsOpen
        /// to false. It then attaches to the new group and recomputes membership.
        /// </summary>
        public GroupViewModel GroupContext
        {
            get => _groupContext;
            set
            {
                if (value == null)
                {
                    IsAddingToGroup      = false;
                    IsRemovingFromGroup  = false;
                }

                if (_groupContext == value) return;

                if (_groupContext != null)
                {
                    _groupContext.Subject.ChannelAdded   -= GroupContext_ChannelAdded;
                    _groupContext.Subject.ChannelRemoved -= GroupContext_ChannelRemoved;
                    _groupContext.IsOpen                  = false;
                }

                _groupContext   = value;
                IsGroupSelected = _groupContext != null;

                if (value == null)
                {
                    IsGroupMember = false;
                    RaisePropertyChanged(nameof(MuteState));
                    RaisePropertyChanged(nameof(GroupContext));
                    return;
                }

                _groupContext.Subject.ChannelAdded   += GroupContext_ChannelAdded;
                _groupContext.Subject.ChannelRemoved += GroupContext_ChannelRemoved;

                // Membership is read from the module's GroupMembership using the group's number,
                // not from the group itself.
                IsGroupMember      = Module.GroupMembership.IsMember(_groupContext.GroupNumber);
                IsAddingToGroup     = false;
                IsRemovingFromGroup = false;

                RaisePropertyChanged(nameof(MuteState));
                RaisePropertyChanged(nameof(GroupContext));
            }
        }

        /// <summary>
        /// Expects a string in milliseconds, as built by the constructor, Contribution_DelayChanged
        /// and SessionPropertyChanged, and stores it converted into the session's display units.
        /// </summary>
        public string GroupsDelayTime
        {
            get => _groupsDelayTime;
            private set
            {
                var ms = _displayDelayTimeConverter.ConvertToMilliseconds(
                    value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature);

                SetProperty(
                    ref _groupsDelayTime,
                    _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(
                        ms,
                        CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                        CurrentSessionConfiguration.AmbientTemperature));
            }
        }

        /// <summary>
        /// This auto-property raises nothing itself; Contribution_GainChanged raises the change by
        /// hand.
        /// </summary>
        public double GroupsGain { get; private set; }

        public bool IsAddingToGroup
        {
            get => _isAddingToGroup;
            private set => SetProperty(ref _isAddingToGroup, value);
        }

        /// <summary>
        /// Raises MuteState rather than its own name, because MuteState is the property that
        /// reflects group mutes.
        /// </summary>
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
        /// The hide flags expose the entities' raw int values; each one is refreshed by its
        /// entity's change handler.
        /// </summary>
        public int IsDelayHidden => _hideDelay.Value;

        public int IsGainHidden => _hideGain.Value;

        public bool IsGroupMember
        {
            get => _isGroupMember;
            private set => SetProperty(ref _isGroupMember, value);
        }

        /// <summary>
        /// A selected group forces IsSelected off; setting false leaves IsSelected unchanged.
        /// </summary>
        public bool IsGroupSelected
        {
            get => _isGroupSelected;
            private set
            {
                SetProperty(ref _isGroupSelected, value);
                if (value && IsSelected) IsSelected = false;
            }
        }

        public bool IsMuted
        {
            get => _mutley.Value;
            set => ApplyMute(value);
        }

        public int IsPolarityHidden => _hidePolarity.Value;

        public bool IsRemovingFromGroup
        {
            get => _isRemovingFromGroup;
            private set => SetProperty(ref _isRemovingFromGroup, value);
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
        /// The channel's own mute wins: when muted it is Mute even if a group is muted; otherwise
        /// any group mute gives PartialMute, and otherwise Unmuted.
        /// </summary>
        public MuteState MuteState => IsMuted
            ? MuteState.Mute
            : IsAnyGroupMuted
                ? MuteState.PartialMute
                : MuteState.Unmuted;

        /// <summary>
        /// Name writes go straight to this channel's entity, with no multi-select fan-out;
        /// MaxNameLength is exposed for binding and not checked here.
        /// </summary>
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
        /// Marks an add as pending, which disables both group commands, then asks the module to
        /// join the current group's number; the flag is cleared when the group reports a channel
        /// change for this input.
        /// </summary>
        private void AddToGroup()
        {
            if (GroupContext == null) return;

            IsAddingToGroup     = true;
            IsRemovingFromGroup = false;
            Module.GroupMembership.Add(GroupContext.GroupNumber);
        }

        /// <summary>
        /// Each contribution handler routes its update through SafeGuiInvoker.TryInvoke before
        /// touching bound properties.
        /// </summary>
        private void Contribution_Contributing(object sender, EventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => { IsGroupsContributing = true; }, true);

        private void Contribution_DelayChanged(object sender, GroupDelayChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => { GroupsDelayTime = $"{e.Delay}ms"; }, true);

        /// <summary>
        /// GroupsGain has no notifying setter, so the change is raised explicitly after assignment.
        /// </summary>
        private void Contribution_GainChanged(object sender, GroupGainChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() =>
            {
                GroupsGain = e.Gain;
                RaisePropertyChanged(nameof(GroupsGain));
            }, true);

        private void Contribution_MuteChanged(object sender, GroupMuteChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => { IsAnyGroupMuted = e.IsMuted; }, true);

        private void Contribution_Withdrawn(object sender, EventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => { IsGroupsContributing = false; }, true);

        /// <summary>
        /// Pending flags are cleared only when the added channel is this module's input, but
        /// IsGroupMember is recomputed for any added channel; GroupContext is checked again inside
        /// the delegate as well.
        /// </summary>
        private void GroupContext_ChannelAdded(object sender, ChannelAddedEventArgs e)
        {
            if (GroupContext == null) return;
            SafeGuiInvoker.TryInvoke(() =>
            {
                // Re-evaluate local membership after any channel change.
                if (Module.Input == e.Channel)
                {
                    IsAddingToGroup     = false;
                    IsRemovingFromGroup = false;
                }

                IsGroupMember = GroupContext != null && Module.GroupMembership.IsMember(GroupContext.GroupNumber);
            }, true);
        }

        /// <summary>
        /// Mirrors the added case without the outer null check; the inner check still yields
        /// IsGroupMember false when no group is set.
        /// </summary>
        private void GroupContext_ChannelRemoved(object sender, ChannelRemovedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                if (Module.Input == e.Channel)
                {
                    IsAddingToGroup     = false;
                    IsRemovingFromGroup = false;
                }

                IsGroupMember = GroupContext != null && Module.GroupMembership.IsMember(GroupContext.GroupNumber);
            }, true);
        }
        
        /// <summary>
        /// Marks a removal as pending and asks the module to leave the current group's number; the
        /// group's channel events clear the flag again.
        /// </summary>
        private void RemoveFromGroup()
        {
            if (GroupContext == null) return;

            IsRemovingFromGroup = true;
            IsAddingToGroup     = false;
            Module.GroupMembership.Remove(GroupContext.GroupNumber);
        }

        /// <summary>
        /// Only delay units and ambient temperature affect the delay text. Both the channel's delay
        /// and the group delay are re-rendered from their millisecond sources.
        /// </summary>
        private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(CurrentSessionConfiguration.DelayDisplayUnits) &&
                e.PropertyName != nameof(CurrentSessionConfiguration.AmbientTemperature))
                return;

            RefreshDisplayDelayTime();
            GroupsDelayTime = $"{Module.GroupContribution.DelayTime}ms";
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

        /// <summary>
        /// The entity handlers below only re-raise the matching view model properties, routed
        /// through SafeGuiInvoker.TryInvoke.
        /// </summary>
        private void PolaritySubject_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Polarity)), true);

        private void NameSubject_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Name)), true);

        private void MutleyAll_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(MuteState)), true);

        private void Mutley_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged(nameof(IsMuted));
                RaisePropertyChanged(nameof(MuteState));
            }, true);

        private void HidePolarity_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsPolarityHidden)), true);

        private void HideGain_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsGainHidden)), true);

        private void HideDelay_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsDelayHidden)), true);

        /// <summary>
        /// The dial is re-situated from the live value before Gain is raised, so cursor and
        /// property show the same entity value.
        /// </summary>
        private void GainSubject_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() =>
            {
                GainDialCursor.Situate();
                RaisePropertyChanged(nameof(Gain));
            }, true);

        /// <summary>
        /// Besides moving the cursor, a delay change re-renders the display text in the current
        /// units.
        /// </summary>
        private void DelayTimeSubject_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() =>
            {
                DelayTimeCursor.Situate();
                RefreshDisplayDelayTime();
            }, true);
        
        /// <summary>
        /// Renders the delay entity's milliseconds in the current units. The property name is
        /// passed explicitly because this is not called from the DisplayDelayTime setter. Unlike
        /// that setter, it writes nothing back to the entity.
        /// </summary>
        private void RefreshDisplayDelayTime()
        {
            SetProperty(
                ref _displayDelayTime,
                _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(
                    _delayTimeSubject.Value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature),
                nameof(DisplayDelayTime));
        }

        /// <summary>
        /// Does nothing when no observer is held; otherwise detaches the handler and forgets the
        /// observer, so a later call is a no-op.
        /// </summary>
        private void UnsubscribeRelativeGainDeadbandObserver()
        {
            if (_relativeGainDeadbandObserver == null) return;

            _relativeGainDeadbandObserver.RelativeDeadbandChanged -= RelativeGainLimitChanged;
            _relativeGainDeadbandObserver = null;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The flag makes the unsubscriptions run only once, while base.Dispose is still called
            // on every call.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Only the current context's handlers can be attached here, since the
                    // GroupContext setter detaches those of any previous context.
                    if (GroupContext?.Subject != null)
                    {
                        GroupContext.Subject.ChannelAdded   -= GroupContext_ChannelAdded;
                        GroupContext.Subject.ChannelRemoved -= GroupContext_ChannelRemoved;
                    }

                    Module.GroupContribution.Contributing -= Contribution_Contributing;
                    Module.GroupContribution.DelayChanged -= Contribution_DelayChanged;
                    Module.GroupContribution.GainChanged  -= Contribution_GainChanged;
                    Module.GroupContribution.MuteChanged  -= Contribution_MuteChanged;
                    Module.GroupContribution.Withdrawn    -= Contribution_Withdrawn;

                    _nameSubject.PropertyChanged       -= NameSubject_PropertyChanged;
                    _mutley.PropertyChanged            -= Mutley_PropertyChanged;
                    _mutleyAll.PropertyChanged         -= MutleyAll_PropertyChanged;
                    _hidePolarity.PropertyChanged      -= HidePolarity_PropertyChanged;
                    _hideGain.PropertyChanged          -= HideGain_PropertyChanged;
                    _hideDelay.PropertyChanged         -= HideDelay_PropertyChanged;
                    _polaritySubject.PropertyChanged   -= PolaritySubject_PropertyChanged;
                    _gainSubject.PropertyChanged       -= GainSubject_PropertyChanged;
                    _delayTimeSubject.PropertyChanged  -= DelayTimeSubject_PropertyChanged;

                    CurrentSessionConfiguration.StaticPropertyChanged -= SessionPropertyChanged;

                    UnsubscribeRelativeGainDeadbandObserver();

                    // Unsubscribing matters most for RelativeModeEnabled, whose strong subscriber
                    // reference would otherwise keep this instance alive.
                    _eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>()
                                   .Unsubscribe(MultiInputChannelsSelectedChanged);
                    _eventAggregator.GetEvent<InputChannelSelectedEvent>()
                                   .Unsubscribe(SingleInputChannelSelected);
                    _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>()
                                   .Unsubscribe(NoInputChannelSelected);
                    _eventAggregator.GetEvent<RelativeModeEnabled>()
                                   .Unsubscribe(RelativeModeChanged);
                }

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
