/*
 * Shows the channels of a library preset when it is selected, and keeps the view visible only
 * while the explorer's drive module selection fits that preset. Preset selection events go to
 * Show, which loads the preset through the shared cache on a worker thread and then fills Input,
 * Outputs and the names. Folder or library selection resets the state through PresetUnselected.
 * Module selection changes recompute visibility from the last preset info, and the load command
 * publishes the loaded preset to the apply step. Through _showCts, only the most recent
 * selection's load can update the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.ModulePresets;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The channels of the library preset last selected, shown while the selected drive modules
    /// have as many outputs as the preset has channels. LoadToDeviceModulesCommand asks for the
    /// preset to be applied to those modules.
    /// </summary>
    [Export(typeof(PresetModulesViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PresetModulesViewModel : BindableBase, IDisposable
    {
        private readonly PresetCache _presetCache;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly IEventAggregator _eva;
        /// <summary>
        /// True while the latest library browser selection is a preset rather than a folder or
        /// library; module selection changes can make the view visible only while it is set.
        /// </summary>
        private bool _isVisible;
        private bool _presetMostRecentSelection;
        private PresetInfoViewModel _presetInfo;
        private PresetViewModel _presetVm;
        private RepositoryInputPresetViewModel _input;
        private List<RepositoryOutputPresetViewModel> _outputs;
        private string _presetName;
        private string _oemName;
        /// <summary>
        /// Cancellation source of the load started by the latest Show; it is replaced on each Show
        /// and cancelled by a newer selection or by Dispose.
        /// </summary>
        private CancellationTokenSource _showCts;
        private bool _isDisposed;

        [ImportingConstructor]
        public PresetModulesViewModel(IEventAggregator eventAggregator, IDeviceModuleSelectionState deviceModuleSelectionState, PresetCache presetCache)
        {
            _eva = eventAggregator;
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _presetCache = presetCache;
            // Folder and library selections share one handler, which ignores their payloads.
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(PresetUnselected, ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(PresetUnselected, ThreadOption.UIThread);
            // Handlers are marshalled to the UI thread, and Show resumes there after its await, so
            // the shared fields are only written on that thread.
            _eva.GetEvent<PresetSelectedEvent>().Subscribe(Show, ThreadOption.UIThread);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(() => IsVisible = false, ThreadOption.UIThread);
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            // Publishes whatever preset info and loaded preset the fields hold when the command
            // runs.
            LoadToDeviceModulesCommand = new DelegateCommand(() =>
                _eva.GetEvent<ShowRepositoryToModulePresetsEvent>().Publish(Tuple.Create(_presetInfo, _presetVm)));
        }

        public ICommand LoadToDeviceModulesCommand { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public RepositoryInputPresetViewModel Input
        {
            get => _input;
            private set => SetProperty(ref _input, value);
        }

        public List<RepositoryOutputPresetViewModel> Outputs
        {
            get => _outputs;
            private set => SetProperty(ref _outputs, value);
        }

        public string PresetName
        {
            get => _presetName;
            private set => SetProperty(ref _presetName, value);
        }

        public string OemName
        {
            get => _oemName;
            private set => SetProperty(ref _oemName, value);
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            // The && keeps _presetInfo from being read after PresetUnselected, which clears it
            // together with the flag.
            IsVisible = _presetMostRecentSelection && ModuleSelectionMatchesPreset(e, _presetInfo);
        }

        /// <summary>
        /// True in drive module mode when every selected module has as many outputs as the preset
        /// has channels.
        /// </summary>
        private static bool ModuleSelectionMatchesPreset(IDeviceModuleSelectionState selectionState, PresetInfoViewModel presetInfo)
        {
            // Example: a 4-channel preset with two modules of 4 outputs each gives true, and one
            // module with 2 outputs makes it false. An empty selection in drive module mode also
            // gives true, since All is true on no elements.
            return selectionState.CurrentSelectionMode == SelectionMode.DriveModule
                && selectionState.SelectedModules.All(d => d.Outputs.Count() == presetInfo.ChannelCount);
        }

        private void PresetUnselected<T>(T t)
        {
            // Cancelling keeps a running load from filling the view after the user has moved away
            // from the preset.
            _showCts?.Cancel();
            _presetInfo = null;
            _presetMostRecentSelection = false;
            IsVisible = false;
        }

        /// <summary>
        /// The preset is read off the UI thread; a newer selection cancels a read still running.
        /// Failures are published as exceptions, not thrown.
        /// </summary>
        private async void Show(PresetInfoViewModel presetInfoVm)
        {
            _showCts?.Cancel();
            _showCts = new CancellationTokenSource();
            var token = _showCts.Token;
            try
            {
                // The previous channel view models are disposed before the new load, though they
                // stay assigned until the load replaces them.
                Input?.Dispose();
                Outputs?.ForEach(i => i.Dispose());
                // Set before the await, so module selection changes during the load already test
                // against the new preset.
                _presetMostRecentSelection = true;
                _presetInfo = presetInfoVm;
                var subject = presetInfoVm.Subject;

                // The token only stops a task that has not started yet; it does not interrupt the
                // cache read itself.
                var presetVm = await Task.Run(() => _presetCache.GetOrCreate(subject), token);
                // A load that finished after a newer selection or unselection is dropped here
                // rather than overwriting the view.
                token.ThrowIfCancellationRequested();
                _presetVm = presetVm;

                Input = new RepositoryInputPresetViewModel(presetVm.InputDspChannel);
                Outputs = presetVm.OutputDspChannels.Select(d => new RepositoryOutputPresetViewModel(d)).ToList();
                PresetName = presetVm.Node.Name;
                OemName = presetVm.OemName;
                IsVisible = ModuleSelectionMatchesPreset(_deviceModuleSelectionState, _presetInfo);
            }
            catch (OperationCanceledException)
            {
                // A newer selection owns the view now.
            }
            catch (Exception e)
            {
                // Errors, including a null preset info, are reported through the event aggregator;
                // the name falls back to "unknown" when it is missing.
                _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = e,
                    Title = "User Preset Show failure",
                    Details = "Failed to load preset '" + (presetInfoVm?.Subject?.Name ?? "unknown") + "'"
                });
            }
        }

        public void Dispose()
        {
            // Repeated calls return here, so the channel view models are disposed only once.
            if (_isDisposed) return;
            _isDisposed = true;
            _showCts?.Cancel();
            _showCts?.Dispose();
            _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(PresetUnselected);
            _eva.GetEvent<LibrarySelectedEvent>().Unsubscribe(PresetUnselected);
            _eva.GetEvent<PresetSelectedEvent>().Unsubscribe(Show);
            _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
            Input?.Dispose();
            Outputs?.ForEach(i => i.Dispose());
        }
    }
}
