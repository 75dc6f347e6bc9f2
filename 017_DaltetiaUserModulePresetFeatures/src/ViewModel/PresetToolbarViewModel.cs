/*
 * Drives the preset toolbar: it shows the selected preset's name, channel list, OEM name and
 * read-only state, and lets the user cycle channels and save or revert edits. Preset selections
 * are written to an unbounded channel by the PresetSelectedEvent handler, and a background
 * consumer loads each one from PresetCache and passes it to Show(PresetViewModel). That method
 * swaps the hooked preset under _syncRoot, refills _channelSource on the GUI thread, and publishes
 * channel-show events according to the pane and chart type stored in CurrentSessionConfiguration.
 * Change events from the selected preset mark its node altered, which enables Save and Revert.
 * Component-name handling is delegated to ComponentNameManager, which is fed by the device
 * supervisors' events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.ModuleConfig;
using Daltetia.Session;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.ModulePresets;
using Daltetia.UserModulePreset.Features.Module.Providers;
using Daltetia.UserModulePreset.Features.Module.Properties;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(PresetToolbarViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PresetToolbarViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Single-reader queue of selected presets. The UI-thread subscription only writes to it
        /// and ProcessBuffer is its only reader, so presets are loaded one at a time, in arrival
        /// order, away from the UI thread. Completing the writer in Dispose ends the consumer loop.
        /// </summary>
        private readonly Channel<PresetInfoViewModel> _buffer;
        /// <summary>
        /// Holds the consumer started in the constructor; nothing in this class awaits it.
        /// </summary>
        private Task _consumerTask;
        /// <summary>
        /// Holds the selected preset's input channel first and then its outputs in order; the cycle
        /// commands depend on that order. The collection is its own lock, both in the lock
        /// statements here and in EnableCollectionSynchronization, so WPF bindings take the same
        /// lock.
        /// </summary>
        private readonly ObservableCollection<DspViewModelBase> _channelSource;
        private readonly ComponentNameManager _componentNameManager;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly AttachedDeviceSupervisors _deviceSupervisors;
        private readonly ComponentNameResolverProvider _componentNameResolverProvider;
        private readonly IOemComponentNamesProvider _componentNameProvider;
        private readonly IOemBrandingInfoProvider _brandingProvider;
        private readonly PresetCache _presetCache;
        private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;
        private OemComponentNameDropDownViewModel _oemComponentNameDialogViewModel;
        private IEventAggregator _eva;
        /// <summary>
        /// Guards the swap of _selectedPresetVm together with its event hooking and the component
        /// name manager's selection.
        /// </summary>
        private object _syncRoot = new object();
        private IEnumerable<IOemInfo> _brandInfos;

        public DelegateCommand<Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel> ShowOutputChannelCommand { get; }
        public DelegateCommand<Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel> ShowInputChannelCommand { get; }
        public DelegateCommand ShowAllChannelsCommand { get; }
        public DelegateCommand CycleChannelsLeftCommand { get; }
        public DelegateCommand CycleChannelsRightCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand RevertCommand { get; }
        public DelegateCommand AddLocalNoteCommand { get; }
        public ICollectionView Channels { get; }
        public DelegateCommand ToggleComponentNameDropDownCommand { get; }

        /// <summary>
        /// Output DSP names are refreshed only when the drop-down opens, not when it closes.
        /// </summary>
        private void ToggleComponentNameDropDown()
        {
            IsComponentNameDropDownOpen = !IsComponentNameDropDownOpen;
            if (IsComponentNameDropDownOpen)
            {
                _componentNameManager.UpdateOutputDspNames();
            }
        }

        /// <summary>
        /// Cycles the selection rightwards through All, input, outputs, then back to All. With
        /// channels [In, Out1, Out2]: nothing selected gives In, In gives Out1, Out2 gives All. A
        /// preset must be selected and _channelSource must be non-empty, because First() and Last()
        /// throw on an empty sequence.
        /// </summary>
        private void SelectChannelRight()
        {
            // The preset's IsChannelSelected flag, not the collection, decides whether "All" is
            // the current state.
            if (!_selectedPresetVm.IsChannelSelected)
            {
                DspViewModelBase first = null;
                lock (_channelSource)
                {
                    first = _channelSource.First();
                }
                first.IsSelected = true;
                Show(first);
            }
            else
            {
                DspViewModelBase last = null;
                lock (_channelSource)
                {
                    last = _channelSource.Last();
                }
                if (last.IsSelected)
                {
                    ShowAll();
                }
                else
                {
                    DspViewModelBase next = null;
                    lock (_channelSource)
                    {
                        // The entry after the first selected one. The last entry is known not to
                        // be selected here, so index + 1 stays in range. This assumes at most one
                        // entry is selected at a time.
                        next = _channelSource.ElementAt(_channelSource.IndexOf(_channelSource.First(i => i.IsSelected)) + 1);
                    }
                    // The previous entry is not cleared here. For outputs, MakeChannelSelected
                    // clears the others once the ShowOutputChannelEvent published by Show is
                    // delivered.
                    next.IsSelected = true;
                    Show(next);
                }
            }
        }

        /// <summary>
        /// Mirror of SelectChannelRight. With [In, Out1, Out2] the order is All, Out2, Out1, In,
        /// All: the input going left gives All, and no selection gives the last output.
        /// </summary>
        private void SelectChannelLeft()
        {
            DspViewModelBase currentSelection = null;
            lock (_channelSource)
            {
                currentSelection = _channelSource.First();
            }
            if (currentSelection.IsSelected)
            {
                ShowAll();
            }
            else
            {
                if (!_selectedPresetVm.IsChannelSelected)
                {
                    DspViewModelBase last = null;
                    lock (_channelSource)
                    {
                        last = _channelSource.Last();
                    }
                    last.IsSelected = true;
                    Show(last);
                }
                else
                {
                    DspViewModelBase prev = null;
                    lock (_channelSource)
                    {
                        // The first entry is known not to be selected here, so a selected entry
                        // found by First has index 1 or more and index - 1 stays in range.
                        prev = _channelSource.ElementAt(_channelSource.IndexOf(_channelSource.First(i => i.IsSelected)) - 1);
                    }
                    prev.IsSelected = true;
                    Show(prev);
                }
            }
        }

        /// <summary>
        /// Records "All" in the session before clearing the flags, so the next preset shown by
        /// Show(PresetViewModel) also opens on all channels.
        /// </summary>
        private void ShowAll()
        {
            CurrentSessionConfiguration.LastSelectedPresetChannel.SetAllSelected();
            lock (_channelSource)
            {
                // Flags are cleared on a ToList snapshot taken under the collection lock.
                _channelSource.ToList().ForEach(i => i.IsSelected = false);
            }
            _eva.GetEvent<ShowAllChannelsEvent>().Publish(_selectedPresetVm);
            RaisePropertyChanged(nameof(IsAllChannelsSelected));
        }

        /// <summary>
        /// Dispatches on the runtime type; a channel of any other DspViewModelBase subtype is
        /// ignored.
        /// </summary>
        private void Show(DspViewModelBase channel)
        {
            if (channel is Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel inputModel)
            {
                Show(inputModel);
            }
            else if (channel is Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel outputModel)
            {
                Show(outputModel);
            }
        }

        private void Show(Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel obj)
        {
            // The pane is stored before publishing, so a later preset reopens on the input pane.
            CurrentSessionConfiguration.LastSelectedPresetChannel.SetInputSelected();
            switch (CurrentSessionConfiguration.LastSelectedPresetChannel.ChartType)
            {
                case ChartTypes.XOver:
                    // In crossover chart mode the events carry the preset's own input channel; in
                    // EQ chart mode they carry the argument.
                    _eva.GetEvent<ShowInputAllXOversEvent>().Publish(_selectedPresetVm.InputDspChannel);
                    _eva.GetEvent<ShowInputChannelEvent>().Publish(_selectedPresetVm.InputDspChannel);
                    break;
                case ChartTypes.Eq:
                    _eva.GetEvent<ShowInputChannelEvent>().Publish(obj);
                    _eva.GetEvent<ShowInputChannelEqEvent>().Publish(obj);
                    break;
                default:
                    // Any chart type other than XOver or Eq throws.
                    throw new System.NotImplementedException();
            }
        }

        private void Show(Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel obj)
        {
            // Storing the channel number lets Show(PresetViewModel) reselect the output with the
            // same number on the next preset.
            CurrentSessionConfiguration.LastSelectedPresetChannel.SetOutputSelected(obj.ChannelNo);
            switch (CurrentSessionConfiguration.LastSelectedPresetChannel.ChartType)
            {
                case ChartTypes.XOver:
                    _eva.GetEvent<ShowOutputChannelEvent>().Publish(obj);
                    _eva.GetEvent<ShowOutputChannelXOverEvent>().Publish(obj);
                    break;
                case ChartTypes.Eq:
                    _eva.GetEvent<ShowOutputChannelEvent>().Publish(obj);
                    _eva.GetEvent<ShowOutputChannelEqEvent>().Publish(obj);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        [ImportingConstructor]
        public PresetToolbarViewModel(
            IEventAggregator eventAggregator,
            IOemBrandingInfoProvider branding,
            IDeviceModuleSelectionState deviceModuleSelectionState,
            PresetCache presetCache,
            PinnedDeviceMemoryState pinnedDeviceMemoryState,
            AttachedDeviceSupervisors deviceSupervisors,
            ComponentNameResolverProvider componentNameResolverProvider,
            IOemComponentNamesProvider componentNameProvider,
            IOemBrandingInfoProvider brandingProvider)
        {
            // Both branding parameters have the same type. The first is used only for this Fetch
            // call; the second is handed to ComponentNameManager.
            _brandInfos = branding.Fetch();
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _presetCache = presetCache;
            _pinnedDeviceMemoryState = pinnedDeviceMemoryState;
            _eva = eventAggregator;
            _deviceSupervisors = deviceSupervisors;
            _componentNameResolverProvider = componentNameResolverProvider;
            _componentNameProvider = componentNameProvider;
            _brandingProvider = brandingProvider;
            // The drop-down view model must exist before the manager, which receives it. Its
            // RequestClose closes the drop-down through IsComponentNameDropDownOpen.
            _oemComponentNameDialogViewModel = new OemComponentNameDropDownViewModel(_componentNameResolverProvider, _eva);
            _oemComponentNameDialogViewModel.RequestClose += OnComponentNameDialogRequestClose;
            _componentNameManager = new ComponentNameManager(
                _deviceSupervisors,
                _componentNameResolverProvider,
                _brandingProvider,
                _componentNameProvider,
                _oemComponentNameDialogViewModel,
                mismatch => SelectedOemComponentNameMismatch = mismatch,
                _eva);
            this.CycleChannelsLeftCommand = new DelegateCommand(new System.Action(this.SelectChannelLeft));
            this.CycleChannelsRightCommand = new DelegateCommand(new System.Action(this.SelectChannelRight));
            this.ShowOutputChannelCommand = new DelegateCommand<Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel>(new System.Action<Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel>(this.Show));
            this.ShowInputChannelCommand = new DelegateCommand<Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel>(new System.Action<Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel>(this.Show));
            this.AddLocalNoteCommand = new DelegateCommand(new System.Action(this.AddLocalNote));
            // Save and Revert are enabled only while a preset is selected and its node is altered.
            // DelegateCommand does not watch these values, so every place that changes IsAltered
            // or the selection calls RaiseCanExecuteChanged.
            this.SaveCommand = new DelegateCommand(new System.Action(this.Save), () => _selectedPresetVm != null && _selectedPresetVm.Node.IsAltered);
            this.RevertCommand = new DelegateCommand(new System.Action(this.Revert), () => _selectedPresetVm != null && _selectedPresetVm.Node.IsAltered);
            this.ShowAllChannelsCommand = new DelegateCommand(new System.Action(this.ShowAll));
            this.ToggleComponentNameDropDownCommand = new DelegateCommand(this.ToggleComponentNameDropDown);
            // The buffer is created before the consumer starts because ProcessBuffer reads it at
            // once. _channelSource is touched only after a preset arrives, and that needs the
            // subscription made below.
            _buffer = Channel.CreateUnbounded<PresetInfoViewModel>();
            _consumerTask = Task.Factory.StartNew(ProcessBuffer);
            _channelSource = new ObservableCollection<DspViewModelBase>();
            BindingOperations.EnableCollectionSynchronization(_channelSource, _channelSource);
            this.Channels = CollectionViewSource.GetDefaultView(_channelSource);
            // Only enqueues. TryWrite on an unbounded channel succeeds until the writer is
            // completed; after Dispose it returns false and the preset is dropped.
            _eva.GetEvent<PresetSelectedEvent>().Subscribe(p => _buffer.Writer.TryWrite(p), ThreadOption.UIThread);
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(f =>
            {
                // Resetting the key lets a preset that is missing again be reported again after a
                // folder change.
                _unavailablePresetKey = null;
                ClearSelectedPreset();
            }, ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(f => IsVisible = false, ThreadOption.UIThread);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(() => IsVisible = false, ThreadOption.UIThread);
            _eva.GetEvent<ShowLibrariesViewsEvent>().Subscribe(() => IsVisible = true, ThreadOption.UIThread);
            _eva.GetEvent<UserLibraryCreatedEvent>().Subscribe(_ => IsVisible = true, ThreadOption.UIThread);
            _eva.GetEvent<UserLibraryInstalledEvent>().Subscribe(_ => IsVisible = true, ThreadOption.UIThread);
            // These keep the channels' IsSelected flags in step with show events, whether this
            // class or another publisher raised them.
            _eva.GetEvent<ShowInputChannelEvent>().Subscribe(MakeInputChannelSelected, ThreadOption.UIThread);
            _eva.GetEvent<ShowInputChannelEqEvent>().Subscribe(MakeInputChannelSelected, ThreadOption.UIThread);
            _eva.GetEvent<ShowOutputChannelEvent>().Subscribe(MakeChannelSelected, ThreadOption.UIThread);
            _eva.GetEvent<ShowOutputChannelEqEvent>().Subscribe(MakeChannelSelected, ThreadOption.UIThread);
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            _pinnedDeviceMemoryState.SelectionChanged += PinnedDeviceMemory_SelectionChanged;
            // Loads the devices known at this point. Later arrivals, fallbacks and terminations
            // reach the manager through the handlers added below.
            _componentNameManager.FindDevices();
            _deviceSupervisors.Physical.NewDeviceFound += _componentNameManager.LoadDevice;
            _deviceSupervisors.Virtual.NewDeviceFound += _componentNameManager.LoadDevice;
            _deviceSupervisors.Physical.NewFallbackDeviceFound += _componentNameManager.LoadDevice;
            _deviceSupervisors.Virtual.NewFallbackDeviceFound += _componentNameManager.LoadDevice;
            _deviceSupervisors.Physical.TerminateDevice += _componentNameManager.DisconnectDevice;
            _deviceSupervisors.Virtual.TerminateDevice += _componentNameManager.DisconnectDevice;
        }

        private void PinnedDeviceMemory_SelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
        {
            // Recomputed from both states, so a pinned memory change can hide or reveal the
            // toolbar.
            IsVisible = GetVisibleState(_deviceModuleSelectionState, _pinnedDeviceMemoryState);
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            // Uses the selection state carried by the event rather than the stored field.
            IsVisible = GetVisibleState(e, _pinnedDeviceMemoryState);
        }

        private static bool GetVisibleState(IDeviceModuleSelectionState deviceModuleSelectionState, PinnedDeviceMemoryState pinnedDeviceMemoryState)
        {
            // Visible only in preset selection mode (no devices selected; those show their memory
            // instead) with no pinned device memory.
            return deviceModuleSelectionState.CurrentSelectionMode != SelectionMode.Device && pinnedDeviceMemoryState.Model == null;
        }

        /// <summary>
        /// Switches the view to all channels before adding the note. It then marks both the preset
        /// and its node as altered so Save and Revert become enabled. A preset must be selected.
        /// </summary>
        private void AddLocalNote()
        {
            _eva.GetEvent<ShowAllChannelsEvent>().Publish(_selectedPresetVm);
            _selectedPresetVm.Attachments.AddNote();
            _selectedPresetVm.IsAltered = true;
            _selectedPresetVm.Node.IsAltered = true;
            SaveCommand.RaiseCanExecuteChanged();
            RevertCommand.RaiseCanExecuteChanged();
        }

        private void Revert()
        {
            // The flag is cleared before the cache reverts the preset, and the re-added node is
            // shown. When the cache returns a new view model instance, Show swaps to it and
            // unhooks the old one.
            _selectedPresetVm.Node.IsAltered = false;
            _presetCache.Revert(_selectedPresetVm);
            var cpy = _presetCache.Add(_selectedPresetVm.Node);
            Show(cpy);
        }

        private void Save()
        {
            // Both recovery providers commit before any altered flag is cleared.
            _selectedPresetVm.PresetRecoveryProvider.Commit();
            _selectedPresetVm.Attachments.RecoveryProvider.Commit();
            // Attachments are cleared before the node. If this raises PropertyChanged,
            // Attachments_PropertyChanged marks the node altered, and the assignment to
            // Node.IsAltered below clears it again.
            _selectedPresetVm.Attachments.IsAltered = false;
            _selectedPresetVm.IsAltered = false;
            _selectedPresetVm.Node.IsAltered = false;
            SaveCommand.RaiseCanExecuteChanged();
            RevertCommand.RaiseCanExecuteChanged();
        }

        private void MakeChannelSelected(Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel obj)
        {
            // Deselects every other output of the selected preset, then selects the given one. A
            // preset must be selected. The input channel is not touched.
            _selectedPresetVm.OutputDspChannels.Except(new[] { obj }).ToList().ForEach(i => i.IsSelected = false);
            obj.IsSelected = true;
        }


        private void MakeInputChannelSelected(Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel dsp)
        {
            // The argument is ignored; the selected preset's own input channel is flagged. Outputs
            // are not cleared. Nothing happens when no preset is selected.
            if (_selectedPresetVm != null) _selectedPresetVm.InputDspChannel.IsSelected = true;
        }

        /// <summary>
        /// Runs until the writer is completed. ReadAllAsync still yields items queued before
        /// completion. Each failure is caught inside the loop, so one bad preset does not stop
        /// later ones.
        /// </summary>
        private async Task ProcessBuffer()
        {
            await foreach (var item in _buffer.Reader.ReadAllAsync())
            {
                try
                {
                    // Loads or builds the preset view model. A missing preset surfaces as the
                    // exception caught below.
                    var vm = _presetCache.GetOrCreate(item.Subject);
                    Show(vm);
                }
                catch (DriveModuleLibraryPresetNotFoundExeception ex)
                {
                    // A missing preset hides the toolbar and is reported in user-facing form. The
                    // report is suppressed when it repeats.
                    HideUnavailablePreset(item);
                    ReportUnavailablePreset(item, ex);
                }
                catch (System.Exception ex)
                {
                    HideUnavailablePreset(item);
                    // Other failures are logged with the preset ID and library attached as
                    // exception data.
                    ex.Data.Add("Preset ID", item.Subject.Id);
                    ex.Data.Add("Library", item.Subject.Root.Provider?.Info);
                    _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Title = "Fetching Preset", Details = FetchDetails(item) });
                }
            }
        }

        private void HideUnavailablePreset(PresetInfoViewModel item)
        {
            // The selection is cleared before PresetUnavailableEvent is published, so subscribers
            // see an empty toolbar.
            ClearSelectedPreset();

            _eva.GetEvent<PresetUnavailableEvent>().Publish(item);
        }

        private void ReportUnavailablePreset(PresetInfoViewModel item, DriveModuleLibraryPresetNotFoundExeception ex)
        {
            // Duplicate suppression: the key of the last reported preset is kept until Show
            // succeeds or a folder is selected. Selecting missing preset P twice in a row notifies
            // once; selecting P, then a found preset Q, then P again notifies twice.
            var key = _presetCache.CreateKey(item.Subject);
            if (key == _unavailablePresetKey)
            {
                return;
            }

            _unavailablePresetKey = key;

            var title = $"{Properties.Resources.PresetUnavailableNotificationTitle}: {item.Subject.Id} in {item.Subject.Root.Provider.Info}";
            _eva.GetEvent<InsertUserFriendlyExceptionEvent>().Publish(new LogUserFriendlyExceptionInfo
            {
                Exception = new DriveModuleLibraryPresetNotFoundExeception(title, ex),
                Title = title,
                Details = FetchDetails(item),
                UserFriendlyMessage = string.Format(Properties.Resources.PresetUnavailableNotificationMsg, item.Subject.Name, item.Subject.Root.Name)
            });
        }

        private static string FetchDetails(PresetInfoViewModel item)
        {
            // Uses ?. so a library without a provider yields an empty library part.
            return $"Fetching Preset {item.Subject.Id} from library {item.Subject.Root.Provider?.Info}";
        }

        private void ClearSelectedPreset()
        {
            // The preset is unhooked and released under _syncRoot, matching the swap in
            // Show(PresetViewModel). The visible state is then reset on the GUI thread.
            lock (_syncRoot)
            {
                if (_selectedPresetVm != null)
                {
                    Unhook(_selectedPresetVm);
                    _selectedPresetVm = null;
                }
                _componentNameManager.ClearSelection();
            }
            SafeGuiInvoker.TryInvoke(() =>
            {
                // The backing field is written directly and the change raised by hand, which
                // bypasses the Name setter's write-back to a preset node.
                _name = null;
                RaisePropertyChanged(nameof(Name));
                lock (_channelSource)
                {
                    _channelSource.Clear();
                }
                CardinalityDecription = null;
                OemName = null;
                IsVisible = false;
                SaveCommand.RaiseCanExecuteChanged();
                RevertCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(IsReadOnly));
                RaisePropertyChanged(nameof(IsAllChannelsSelected));
            }, true);
        }

        #region Tracking of the attributes and charts of the selected preset's channels

        /// <summary>
        /// Removes exactly the four handlers that Show(PresetViewModel) adds. A preset left hooked
        /// would keep running these handlers, which act on the current _selectedPresetVm, and could
        /// mark the newer preset altered.
        /// </summary>
        private void Unhook(PresetViewModel vm)
        {
            vm.Attachments.PropertyChanged -= Attachments_PropertyChanged;
            vm.Node.PropertyChanged -= FolderNode_PropertyChanged;
            vm.StateChangedTrackers.ToList().ForEach(i => i.StateChanged -= SelectedPreset_StateChanged);
            vm.PropertyChanged -= SelectedPreset_PropertyChanged;
        }

        public ICommand SelectChannelCommand { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// False when no preset is selected or its library provider does not implement
        /// IPresetLibraryReadOnly.
        /// </summary>
        public bool IsReadOnly => _selectedPresetVm?.Node.Root.Provider is IPresetLibraryReadOnly root && root.IsReadOnly;

        /// <summary>
        /// Shows a preset in three stages. First, when it is a different preset, the handlers move
        /// to it under _syncRoot. Next, the toolbar fields and channel list are filled on the GUI
        /// thread. Last, the pane stored in the session (all, input or output) is restored by
        /// publishing the matching show events.
        /// </summary>
        private void Show(PresetViewModel vm)
        {
            _unavailablePresetKey = null;

            lock (_syncRoot)
            {
                // Returns early only when the same preset is already visible. The same preset
                // while hidden skips the swap but still republishes the pane events and recomputes
                // visibility.
                if (_selectedPresetVm == vm && IsVisible) return;
            }

            if (_selectedPresetVm != vm)
            {
                string name = string.Empty;
                lock (_syncRoot)
                {
                    if (_selectedPresetVm != null)
                    {
                        Unhook(_selectedPresetVm);
                    }
                    _selectedPresetVm = vm;
                    _componentNameManager.SetSelectedPreset(vm);
                    // The name is read inside the lock so the GUI update uses the node that was
                    // just hooked.
                    name = _selectedPresetVm.Node.Name;
                    _selectedPresetVm.Node.PropertyChanged += FolderNode_PropertyChanged;
                    _selectedPresetVm.StateChangedTrackers.ToList().ForEach(i => i.StateChanged += SelectedPreset_StateChanged);
                    _selectedPresetVm.PropertyChanged += SelectedPreset_PropertyChanged;
                    _selectedPresetVm.Attachments.PropertyChanged += Attachments_PropertyChanged;
                }
                SafeGuiInvoker.TryInvoke(() =>
                {
                    // Written to the field rather than through Name, whose setter would copy the
                    // node's own name back into the node.
                    _name = name;
                    RaisePropertyChanged(nameof(Name));
                    lock (_channelSource)
                    {
                        _channelSource.Clear();
                        _channelSource.Add(vm.InputDspChannel);
                        _channelSource.AddRange(vm.OutputDspChannels);
                    }
                    // For example, a preset with three outputs gives "3-way".
                    CardinalityDecription = $"{vm.OutputDspChannels.Count()}-way";
                    OemName = vm.OemName;
                    _componentNameManager.UpdateSelectedOemComponentNameMismatch(vm.OemId);
                    SaveCommand.RaiseCanExecuteChanged();
                    RevertCommand.RaiseCanExecuteChanged();
                }, true);
            }
            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged(nameof(IsAllChannelsSelected));
                if (CurrentSessionConfiguration.LastSelectedPresetChannel.SelectedPane == Pane.All)
                {
                    _eva.GetEvent<ShowAllChannelsEvent>().Publish(vm);
                }
                else if (CurrentSessionConfiguration.LastSelectedPresetChannel.SelectedPane == Pane.Input)
                {
                    if (CurrentSessionConfiguration.LastSelectedPresetChannel.ChartType == ChartTypes.XOver)
                    {
                        _eva.GetEvent<ShowInputChannelEvent>().Publish(vm.InputDspChannel);
                        _eva.GetEvent<ShowInputAllXOversEvent>().Publish(vm.InputDspChannel);
                    }
                    else
                    {
                        _eva.GetEvent<ShowInputChannelEvent>().Publish(vm.InputDspChannel);
                        _eva.GetEvent<ShowInputChannelEqEvent>().Publish(vm.InputDspChannel);
                    }
                }
                else // Output
                {
                    // Output pane: the output whose number matches the stored
                    // SelectedOutputChannel is reselected, falling back to the last output. For
                    // example, with stored channel 3 and outputs 1 and 2, output 2 is selected.
                    // With no outputs, no show event is published.
                    var currentOutputSelected = vm.OutputDspChannels.FirstOrDefault(i => i.IsSelected);
                    var cachedSelectedOutputChannel = CurrentSessionConfiguration.LastSelectedPresetChannel.SelectedOutputChannel;
                    // With no output selected, the left side is null, so any stored channel number
                    // counts as different.
                    if (currentOutputSelected?.ChannelNo != cachedSelectedOutputChannel)
                    {
                        var toSelect = vm.OutputDspChannels.FirstOrDefault(i => i.ChannelNo == cachedSelectedOutputChannel)
                            ?? vm.OutputDspChannels.LastOrDefault();
                        if (toSelect != null)
                        {
                            if (currentOutputSelected != null)
                            {
                                currentOutputSelected.IsSelected = false;
                            }
                            toSelect.IsSelected = true;
                            currentOutputSelected = toSelect;
                        }
                    }
                    if (currentOutputSelected != null)
                    {
                        if (CurrentSessionConfiguration.LastSelectedPresetChannel.ChartType == ChartTypes.XOver)
                        {
                            _eva.GetEvent<ShowOutputChannelEvent>().Publish(currentOutputSelected);
                            _eva.GetEvent<ShowOutputChannelXOverEvent>().Publish(currentOutputSelected);
                        }
                        else
                        {
                            _eva.GetEvent<ShowOutputChannelEvent>().Publish(currentOutputSelected);
                            _eva.GetEvent<ShowOutputChannelEqEvent>().Publish(currentOutputSelected);
                        }
                    }
                }
                // Visibility is recomputed rather than set to true, so a device selection or
                // pinned memory keeps the toolbar hidden.
                IsVisible = GetVisibleState(_deviceModuleSelectionState, _pinnedDeviceMemoryState);
                RaisePropertyChanged(nameof(IsReadOnly));
            }, true);
        }

        private void Attachments_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any attachment property change marks the node altered. A preset must be selected.
            _selectedPresetVm.Node.IsAltered = true;
            SaveCommand.RaiseCanExecuteChanged();
            RevertCommand.RaiseCanExecuteChanged();
        }

        private void SelectedPreset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PresetViewModel.IsChannelSelected))
            {
                RaisePropertyChanged(nameof(IsAllChannelsSelected));
            }
        }

        private void SelectedPreset_StateChanged(object sender, System.EventArgs e)
        {
            // Returns once the node is already altered, so repeated state changes do not re-raise
            // the command updates.
            if (_selectedPresetVm.Node.IsAltered) return;
            _selectedPresetVm.Node.IsAltered = true;
            SaveCommand.RaiseCanExecuteChanged();
            RevertCommand.RaiseCanExecuteChanged();
        }
        #endregion

        /// <summary>
        /// Derived from the preset's IsChannelSelected, and false with no preset. Setting true
        /// clears every channel flag. Setting false selects nothing. Both raise the change so the
        /// binding re-reads the derived value. Unlike ShowAll, the setter neither updates the
        /// session nor publishes an event.
        /// </summary>
        public bool IsAllChannelsSelected
        {
            get
            {
                if (_selectedPresetVm == null) return false;
                else return !_selectedPresetVm.IsChannelSelected;
            }
            set
            {
                if (value)
                {
                    lock (_channelSource)
                    {
                        _channelSource.ToList().ForEach(i => i.IsSelected = false);
                    }
                }
                RaisePropertyChanged(nameof(IsAllChannelsSelected));
            }
        }

        private bool _isVisible;
        private string _name;
        private string _cardinalityDecription;
        private bool _isDisposed;
        private PresetViewModel _selectedPresetVm;
        private bool _selectedOemComponentNameMismatch;
        private bool _isComponentNameDropDownOpen;
        private string _unavailablePresetKey;

        /// <summary>
        /// The setter renames the selected preset's node, but only when the value actually changes.
        /// The preset is copied to a local first so the node renamed is the one selected when the
        /// setter ran.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                var vm = _selectedPresetVm;
                if (SetProperty(ref _name, value) && vm != null)
                {
                    vm.Node.Name = value;
                }
            }
        }

        /// <summary>
        /// Set only by Show(PresetViewModel), as "&lt;n&gt;-way", and by ClearSelectedPreset, as
        /// null.
        /// </summary>
        public string CardinalityDecription
        {
            get => _cardinalityDecription;
            private set => SetProperty(ref _cardinalityDecription, value);
        }

        private string _oemName;

        public string OemName
        {
            get => _oemName;
            private set => SetProperty(ref _oemName, value);
        }

        public bool SelectedOemComponentNameMismatch
        {
            get => _selectedOemComponentNameMismatch;
            set => SetProperty(ref _selectedOemComponentNameMismatch, value);
        }

        public OemComponentNameDropDownViewModel OemComponentNameDialogViewModel => _oemComponentNameDialogViewModel;

        private void FolderNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NodeBase.Name))
            {
                // Routes the node's new name through the Name setter, which writes the same value
                // back to the node.
                Name = _selectedPresetVm.Node.Name;
            }
        }

        private void OnComponentNameDialogRequestClose(object sender, System.EventArgs e)
        {
            IsComponentNameDropDownOpen = false;
        }

        public bool IsComponentNameDropDownOpen
        {
            get => _isComponentNameDropDownOpen;
            set => SetProperty(ref _isComponentNameDropDownOpen, value);
        }

        #region Disposal
        /// <summary>
        /// Only managed cleanup is done, and only on the first call. Completing the writer lets
        /// ProcessBuffer finish after draining any queued presets.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_selectedPresetVm != null)
                    {
                        Unhook(_selectedPresetVm);
                    }
                    _eva.GetEvent<ShowInputChannelEvent>().Unsubscribe(MakeInputChannelSelected);
                    _eva.GetEvent<ShowInputChannelEqEvent>().Unsubscribe(MakeInputChannelSelected);
                    _eva.GetEvent<ShowOutputChannelEvent>().Unsubscribe(MakeChannelSelected);
                    _eva.GetEvent<ShowOutputChannelEqEvent>().Unsubscribe(MakeChannelSelected);
                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                    _pinnedDeviceMemoryState.SelectionChanged -= PinnedDeviceMemory_SelectionChanged;
                    _buffer.Writer.Complete();
                    _deviceSupervisors.Physical.NewDeviceFound -= _componentNameManager.LoadDevice;
                    _deviceSupervisors.Virtual.NewDeviceFound -= _componentNameManager.LoadDevice;
                    _deviceSupervisors.Physical.NewFallbackDeviceFound -= _componentNameManager.LoadDevice;
                    _deviceSupervisors.Virtual.NewFallbackDeviceFound -= _componentNameManager.LoadDevice;
                    _deviceSupervisors.Physical.TerminateDevice -= _componentNameManager.DisconnectDevice;
                    _deviceSupervisors.Virtual.TerminateDevice -= _componentNameManager.DisconnectDevice;
                    _componentNameManager.DisposeOf();
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
