/*
 * Shows the detail panel for a preset the user picks in a repository browser. It does this by
 * reacting to Prism events and to changes in the device module selection. A preset selection cooks
 * a PresetViewModel in the background through the PresetCache, then builds input and output
 * wrappers and fills in names. Folder or library selections hide the panel, and so does any later
 * module selection whose output count doesn't match the preset. A single CancellationTokenSource
 * links these paths, so only the newest Show publishes results. Dispose undoes the subscriptions
 * and disposes the wrappers.
 */
using System;
using global::System.Collections.Generic;
using global::System.ComponentModel.Composition;
using global::System.Linq;
using global::System.Threading;
using global::System.Threading.Tasks;
using global::System.Windows.Input;
using global::Prism.Commands;
using global::Prism.Events;
using global::Prism.Mvvm;
using global::Daltetia.Data;
using global::Daltetia.Diagnostics;
using global::Daltetia.Host.Infrastructure;
using global::Daltetia.Host.Infrastructure.Commands;
using global::Daltetia.ModuleConfig;
using global::Daltetia.ModulePreset.Infrastructure;
using global::Daltetia.ModulePreset.Infrastructure.ViewModel;
using global::Daltetia.OemModulePreset.Features.Module.Events;
using global::Daltetia.OemModulePreset.Features.Module.ModulePresets;
using DriveModule = global::Daltetia.Host.Infrastructure.DriveModule;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// MEF shares one instance per container, so every importer sees the same panel state and
    /// subscriptions.
    /// </summary>
    [Export(typeof(PresetModulesViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PresetModulesViewModel : BindableBase, IDisposable
    {
        private bool _isVisible;
        private PresetViewModel _presetVm;
        private RepositoryInputPresetViewModel _input;
        private List<RepositoryOutputPresetViewModel> _outputs;
        private string _presetName;
        private string _oemName;
        /// <summary>
        /// Set to true when Show starts and to false by PresetUnselectedInRepository. It gates
        /// visibility in ExplorerSelectionChanged.
        /// </summary>
        private bool _presetMostRecentRespositorySelection;
        /// <summary>
        /// The preset last passed to Show. It becomes null after a folder or library selection.
        /// </summary>
        private PresetInfoViewModel _presetInfo;
        private bool _isDisposed;

        private readonly PresetCache _presetCache;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly IEventAggregator _eva;
        private readonly BringChannelIntoFocusTuneViewCommand _showInTuneViewCommand;

        // Cancels an in-flight Show (awaiting the async preset cook) when a newer selection
        // supersedes it or the view-model is disposed, so a stale load can't publish a preset
        // for a selection the user already moved away from.
        private CancellationTokenSource _showCts;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
        /// <summary>
        /// Wraps the same field that Show and PresetUnselectedInRepository write directly, so their
        /// changes raise no notification for this property.
        /// </summary>
        public bool PresetMostRecentSelection
        {
            get => _presetMostRecentRespositorySelection;
            set => SetProperty(ref _presetMostRecentRespositorySelection, value);
        }

        public RepositoryInputPresetViewModel Input
        {
            get => _input;
            set => SetProperty(ref _input, value);
        }

        public List<RepositoryOutputPresetViewModel> Outputs
        {
            get => _outputs;
            set => SetProperty(ref _outputs, value);
        }
        public string PresetName
        {
            get => _presetName;
            set => SetProperty(ref _presetName, value);
        }
        public string OemName
        {
            get => _oemName;
            set => SetProperty(ref _oemName, value);
        }

        /// <summary>
        /// Fires whenever the explorer's current selection changes.  We re-evaluate
        /// IsVisible instead of toggling it, because IsVisible also needs to be false
        /// when a different non-compatible module becomes the sole selection.
        /// </summary>
        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            // The && short-circuits, so the output check is skipped while no preset is selected.
            // That matters because _presetInfo is null then.
            IsVisible = _presetMostRecentRespositorySelection && ModuleSelectionMatchesPresetOutputs(e, _presetInfo);
        }

        private static bool ModuleSelectionMatchesPresetOutputs(IDeviceModuleSelectionState deviceModuleSelectionState, PresetInfoViewModel presetInfo)
        {
            // All returns true for an empty selection. Example: two selected modules with 4
            // outputs each and a ChannelCount of 4 give true, but if one of them has 2 outputs the
            // result is false.
            return deviceModuleSelectionState.CurrentSelectionMode == SelectionMode.DriveModule &&
                   deviceModuleSelectionState.SelectedModules.All(d => d.Outputs.Count() == presetInfo.ChannelCount);
        }

        [ImportingConstructor]
        public PresetModulesViewModel(IEventAggregator eventAggregator,
                                      IDeviceModuleSelectionState deviceModuleSelectionState,
                                      PresetCache presetCache,
                                      BringChannelIntoFocusTuneViewCommand showInTuneViewCommand)
        {
            _showInTuneViewCommand = showInTuneViewCommand;
            _eva = eventAggregator;
            // Every handler runs on the UI thread, so it can set bound properties directly. The
            // generic handler serves both payload types.
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(PresetUnselectedInRepository, option: ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(PresetUnselectedInRepository, option: ThreadOption.UIThread);
            _eva.GetEvent<PresetSelectedEvent>().Subscribe(Show, option: ThreadOption.UIThread);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(() => { this.IsVisible = false; }, option: ThreadOption.UIThread);
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _presetCache = presetCache;
            // Selection changes come from the injected state object, not from the event
            // aggregator.
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            _loadToDeviceModulesCommand = new DelegateCommand(() =>
            {
                // Publishes whatever _presetInfo and _presetVm hold when the command runs.
                // _presetInfo is set before the cook finishes, and _presetVm after it.
                _eva.GetEvent<ShowRepositoryToModulePresetsEvent>().Publish(Tuple.Create(_presetInfo, _presetVm));
            });
        }

        private void PresetUnselectedInRepository<T>(T t)
        {
            // A pending Show will then throw at its cancellation check and won't overwrite the
            // hidden state.
            _showCts?.Cancel();
            _presetInfo = null;
            _presetMostRecentRespositorySelection = false;
            IsVisible = false;
        }

        /// <summary>
        /// Runs as async void from the event subscription, so every failure is caught here rather
        /// than thrown to the caller.
        /// </summary>
        private async void Show(PresetInfoViewModel presetInfoVm)
        {
            // A new selection supersedes any in-flight load, so cancel it first.
            _showCts?.Cancel();
            _showCts = new CancellationTokenSource();
            // The token is captured locally, so the check after the await still sees this call's
            // own source even after a newer Show replaces _showCts.
            CancellationToken token = _showCts.Token;
            try
            {
                // The previous wrappers are disposed before new ones are built further down.
                Input.DisposeOf();
                Outputs?.ToList().ForEach(i => i.DisposeOf());

                _presetMostRecentRespositorySelection = true;
                _presetInfo = presetInfoVm;
                DriveModulePresetInfo subject = _presetInfo.Subject;

                // Cook the preset off the UI thread; the result is cached.
                PresetViewModel presetVm = await Task.Run(() => _presetCache.GetOrCreate(subject), token);
                // Needed because cancellation during the cook doesn't interrupt the await.
                token.ThrowIfCancellationRequested();
                _presetVm = presetVm;
                // A newly selected preset opens on all its channels, as the user presets screen does.
                _eva.GetEvent<ShowAllChannelsEvent>().Publish(presetVm);

                // Fresh wrappers around the cooked preset's DSP channels: one for the input, and
                // one for each output.
                Input = new RepositoryInputPresetViewModel(presetVm.InputDspChannel);
                Outputs = presetVm.OutputDspChannels.Select(d => new RepositoryOutputPresetViewModel(d)).ToList();

                DriveModulePresetInfo presetInfo = presetVm.Node;
                PresetName = presetInfo.Name;
                OemName = presetVm.OemName;

                // Checks against the selection as it is now, because modules may have changed
                // while the cook ran.
                IsVisible = ModuleSelectionMatchesPresetOutputs(_deviceModuleSelectionState, _presetInfo);
            }
            catch (OperationCanceledException)
            {
                // Superseded by a newer selection (or disposed) — that load/display owns the VM now.
            }
            catch (Exception e)
            {
                // Other failures are reported through the event aggregator instead of being
                // thrown. The preset name falls back to "unknown" when the info or its subject is
                // null.
                _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = e,
                    Title = "OEM Preset Show failure",
                    Details = "Failed to load preset '" + (presetInfoVm?.Subject?.Name ?? "unknown") + "'"
                });
            }
        }

        private readonly ICommand _loadToDeviceModulesCommand;
        public ICommand LoadToDeviceModulesCommand => _loadToDeviceModulesCommand;

        /// <summary>
        /// Exposes the injected command unchanged for binding.
        /// </summary>
        public BringChannelIntoFocusTuneViewCommand ShowInTuneViewCommand => _showInTuneViewCommand;

        private void Dispose(bool disposing)
        {
            // The flag makes any second Dispose call a no-op.
            if (!_isDisposed)
            {
                // Cancels any in-flight Show whether or not disposing is true.
                _showCts?.Cancel();
                _showCts?.Dispose();

                if (disposing)
                {
                    _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(PresetUnselectedInRepository);
                    _eva.GetEvent<LibrarySelectedEvent>().Unsubscribe(PresetUnselectedInRepository);
                    _eva.GetEvent<PresetSelectedEvent>().Unsubscribe(Show);
                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                    Input?.DisposeOf();
                    // Each output wrapper is disposed before the list is emptied.
                    Outputs?.ForEach(i => i.DisposeOf());
                    Outputs?.Clear();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
