/*
 * Drives a shared dialog that applies a repository preset to the selected device modules, or
 * copies those modules into a repository folder, depending on which show event arrived last. Show
 * and hide events, folder or library selection and module-selection changes arrive through the
 * event aggregator and the selection state, and set the direction, target folder or preset and the
 * displayed names. Ok snapshots the selected modules and works through them on a background task,
 * collecting Warnings and Errors under locks. Both directions end in the parameterless
 * CopyComplete, which publishes a successful commit and hides the dialog only when no warnings or
 * errors were recorded.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.Oem.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.OemModulePreset.Features.Module.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(RepositoryModulePresetsApplyViewModel)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryModulePresetsApplyViewModel : BindableBase, IDisposable
    {
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref this._isVisible, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref this._isLoading, value);
        }

        public int ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref this._progressValue, value);
        }

        /// <summary>
        /// Shows the selected modules' names joined by ", ", or the NoModulesSelected resource text
        /// when no usable name remains.
        /// </summary>
        public string ModuleNames
        {
            get
            {
                var names = SelectedModuleNames();

                return names.Any()
                    ? string.Join(", ", names)
                    : Properties.Resources.NoModulesSelected;
            }
        }

        public string RepositoryName
        {
            get => _folderName;
            set => SetProperty(ref this._folderName, value);
        }

        /// <summary>
        /// Derived from the direction flag, so the setter below raises change notifications for
        /// this and FolderKindIcon by hand.
        /// </summary>
        public string ArrowKindIcon => _repositoryToDeviceDirection ? "ArrowRight" : "ArrowLeft";

        public string FolderKindIcon => _repositoryToDeviceDirection ? "ViewModule" : "FolderOutline";

        public bool RepositoryToDeviceDirection
        {
            get => _repositoryToDeviceDirection;
            set
            {
                SetProperty(ref this._repositoryToDeviceDirection, value);
                RaisePropertyChanged(nameof(ArrowKindIcon));
                RaisePropertyChanged(nameof(FolderKindIcon));
            }
        }

        public ICommand CancelCommand => _cancelCommand;
        public ICommand OkCommand => _okCommand;
        public ICommand CancelInProgressCommand => _cancelInProgressCommand;
        public ICommand ForceOkCommand => _forceOkCommand;

        private Folder _folder;
        private PresetViewModel _presetViewModel;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private CancellationTokenSource _cancellationTokenSource;
        private PresetInfoViewModel _presetInfo;
        private static ICommand _cancelCommand;
        private static ICommand _okCommand;
        private static ICommand _cancelInProgressCommand;
        private static ICommand _forceOkCommand;
        private string _folderName;
        private readonly ExportFactory<DriveModuleModelConfigurator> _configurator;
        private readonly ExportFactory<CopyDriveModule2FolderLevelProvider> _copyModuleFactory;
        private readonly ExportLifetimeContext<CopyDriveModule2FolderLevelProvider> _copyModuleLtc;
        private bool _repositoryToDeviceDirection;
        private bool _isLoading;
        private int _progressValue;
        private int _copyCount;
        private int _copyProgress;
        private bool _isVisible = false;
        /// <summary>
        /// Modules handed to the copy provider whose CompleteDriveModule event has not yet arrived;
        /// it is written by the background task and by the completion handler, so every access
        /// locks the set itself.
        /// </summary>
        private readonly HashSet<DriveModule> _copiesInProgress = new HashSet<DriveModule>();
        /// <summary>
        /// The same lock objects are registered with EnableCollectionSynchronization, so any code
        /// that changes Warnings or Errors from a background thread must hold them.
        /// </summary>
        private readonly object _warningsLock = new object();
        private readonly object _errorsLock = new object();
        private bool disposedValue;

        public ObservableCollection<string> Warnings { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> Errors { get; } = new ObservableCollection<string>();

        [ImportingConstructor]
        internal RepositoryModulePresetsApplyViewModel(
            IEventAggregator eventAggregator,
            IDeviceModuleSelectionState deviceModuleSelectionState,
            ExportFactory<CopyDriveModule2FolderLevelProvider> copyModuleFactory,
            ExportFactory<DriveModuleModelConfigurator> configurator)
        {
            _configurator = configurator;

            _eventAggregator = eventAggregator;
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;

            // FolderSelected and LibrarySelected are delivered on the UI thread; the other
            // subscriptions use the default thread option.
            _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Subscribe(ShowForDevicePresets);
            _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Subscribe(Hide);
            _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Subscribe(ShowForRespository);
            _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Subscribe(Hide);
            _eventAggregator.GetEvent<FolderSelectedEvent>().Subscribe(FolderSelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibrarySelected, ThreadOption.UIThread);

            _cancelCommand = new DelegateCommand(Cancel);
            _okCommand = new DelegateCommand(() => Ok());
            _forceOkCommand = new DelegateCommand(() => Ok(true));

            _cancelInProgressCommand = new DelegateCommand(CancelInProgress);

            _copyModuleFactory = copyModuleFactory;
            // One copy provider export is created here and reused for every copy until Dispose
            // releases it; its completion event feeds the per-module CopyComplete overload.
            _copyModuleLtc = _copyModuleFactory.CreateExport();
            _copyModuleLtc.Value.CompleteDriveModule += CopyComplete;

            // Lets WPF bindings read Warnings and Errors while the background task in Ok adds to
            // them.
            BindingOperations.EnableCollectionSynchronization(Warnings, _warningsLock);
            BindingOperations.EnableCollectionSynchronization(Errors, _errorsLock);
        }

        private void Hide(IDevice device)
        {
            IsVisible = false;
        }

        private void Hide(Folder folder)
        {
            IsVisible = false;
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            RaisePropertyChanged(nameof(ModuleNames));
        }

        /// <summary>
        /// Returns an empty list when there is no selection; names that come out null or whitespace
        /// are dropped, so the fallback text in ModuleNames also covers modules with no name at
        /// all.
        /// </summary>
        private List<string> SelectedModuleNames()
        {
            var modules = _deviceModuleSelectionState?.SelectedModules;
            if (modules == null)
            {
                return new List<string>();
            }

            return modules
                .Select(ModuleName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .ToList();
        }

        /// <summary>
        /// Joins the trimmed device name and logical name with a space, e.g. " Amp1 " and "In 2"
        /// give "Amp1 In 2"; a blank device name returns the logical name alone, and a blank
        /// logical name returns the device name alone.
        /// </summary>
        private static string ModuleName(DriveModule module)
        {
            var deviceName = module?.SourceDevice?.Layout?.DeviceName?.Value?.Trim();
            var logicalName = module?.Input?.LogicalName?.Trim();

            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return logicalName;
            }

            return string.IsNullOrWhiteSpace(logicalName)
                ? deviceName
                : $"{deviceName} {logicalName}";
        }

        /// <summary>
        /// A library is handled as the folder held in its Subject.
        /// </summary>
        private void LibrarySelected(LibraryViewModel model)
        {
            FolderSelected(model.Subject);
        }

        /// <summary>
        /// Called once per module for which a preset application was attempted; the integer cast
        /// truncates, e.g. with 3 modules one call gives 100 * (1 / 3.0) = 33.33, shown as 33.
        /// _copyCount is at least 1 here because Ok only starts the task when it is positive.
        /// </summary>
        private void Progress(object sender, int e)
        {
            _copyProgress++;
            ProgressValue = (int)((100.0) * (_copyProgress / (double)_copyCount));
        }

        /// <summary>
        /// Only requests cancellation; the task checks the token between modules, so a module
        /// already being applied still finishes.
        /// </summary>
        private void CancelInProgress()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Commits the output from the source to the destination
        /// </summary>
        private void Ok(bool force = false)
        {
            // Both lists are cleared first because CopyComplete treats any leftover entry as a
            // failure and keeps the dialog open.
            IsLoading = true;
            lock (_warningsLock)
            {
                Warnings.Clear();
            }

            lock (_errorsLock)
            {
                Errors.Clear();
            }

            ProgressValue = 0;

            // Copies the selection so changes made while the task runs do not alter the modules
            // being processed.
            var selectedModulesSnapshot = _deviceModuleSelectionState?.SelectedModules?.ToList() ?? new List<DriveModule>();
            _copyCount = selectedModulesSnapshot.Count;
            if (_copyCount <= 0)
            {
                // With nothing selected and the lists just cleared, this commits and hides at
                // once.
                CopyComplete();
            }
            else
            {
                // The token is cancelled only by CancelInProgress. It is also passed to StartNew,
                // so a token already cancelled keeps the task from starting.
                _cancellationTokenSource = new CancellationTokenSource();
                _copyProgress = 0;

                Task.Factory.StartNew(() =>
                {
                    if (_repositoryToDeviceDirection)
                    {
                        try
                        {
                            // Any failure here, including a provider that does not implement this
                            // interface, is caught below and reported in Errors, and finally still
                            // resets IsLoading through CopyComplete.
                            var preset = ((IProvisionalPresetRepositoryProvider)_presetViewModel.Node.Root.Provider).FetchCurrent(_presetInfo.Subject.Id);

                            var driveModules = new List<IDriveModule>();
                            foreach (var selectedModule in selectedModulesSnapshot)
                            {
                                // Cancellation stops further modules. Those already applied are
                                // still published below, and the warning keeps the dialog open.
                                if (_cancellationTokenSource.IsCancellationRequested)
                                {
                                    lock (_warningsLock)
                                    {
                                        Warnings.Add("Copy canceled before completion.");
                                    }
                                    break;
                                }

                                // A module the preset cannot apply to only adds its reason to
                                // Errors and does not advance the progress value.
                                if (!selectedModule.CanApply(preset, out var driveModulePresetApplicationReason))
                                {
                                    lock (_errorsLock)
                                    {
                                        Errors.Add(driveModulePresetApplicationReason.ToString());
                                    }
                                }
                                else
                                {
                                    var errors = ApplyPreset(preset, selectedModule, force);

                                    // With force, a non-empty validation text is not reported and
                                    // the module still counts as loaded, because ApplyPreset has
                                    // applied it anyway.
                                    if (!string.IsNullOrWhiteSpace(errors) && !force)
                                    {
                                        var text = $"{selectedModule.SourceDevice.Layout.DeviceName.Value} {selectedModule.LogicalName} failed to load - {errors}";
                                        lock (_warningsLock)
                                        {
                                            Warnings.Add(text);
                                        }
                                    }
                                    else
                                    {
                                        driveModules.Add(selectedModule);
                                    }

                                    Progress(this, 0);
                                }
                            }

                            // Published even when the list is empty, carrying only modules that
                            // loaded without reported problems.
                            _eventAggregator.GetEvent<DriveModulesPresetLoaded>().Publish(driveModules);
                        }
                        catch (Exception ex)
                        {
                            lock (_errorsLock)
                            {
                                Errors.Add(ex.Message);
                            }
                        }
                        finally
                        {
                            CopyComplete();
                        }
                    }
                    else
                    {
                        // In this direction completion is reported per module by the copy
                        // provider's CompleteDriveModule event, not by this loop.
                        foreach (var module in selectedModulesSnapshot)
                        {
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                break;
                            }

                            var dragDropPayload = new DriveModuleDragDropPayload(module);
                            // When the module's input is a DSP model with a BandInfoPath value,
                            // the payload's name is replaced by that trimmed path.
                            if (module.Input is IInputDspModel inputDspModel)
                            {
                                var pathFrom = inputDspModel.Values.OfType<BandInfoPath>().SingleOrDefault();
                                if (pathFrom != null)
                                {
                                    dragDropPayload.ActualName = pathFrom.Value.Trim();
                                }
                            }

                            // Added before the copy starts, so the completion handler always finds
                            // the module to remove.
                            lock (_copiesInProgress)
                            {
                                _copiesInProgress.Add(module);
                            }

                            SafeGuiInvoker.TryInvoke(() =>
                            {
                                try
                                {
                                    _copyModuleLtc.Value.Apply(dragDropPayload, _folder);
                                }
                                catch (SecurityException ex)
                                {
                                    Warnings.Add(ex.Message);
                                    // Counts the failed module as finished so the in-progress set
                                    // can still empty and end the operation.
                                    CopyComplete(this, module);
                                }
                            }, true);
                        }
                    }
                }, _cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Removes the finished module and, once none remain, runs the final completion; the
        /// emptiness check is made under the lock but the final step runs outside it.
        /// </summary>
        private void CopyComplete(object sender, DriveModule driveModule)
        {
            var empty = false;
            lock (_copiesInProgress)
            {
                _copiesInProgress.Remove(driveModule);
                empty = !(_copiesInProgress.Any());
            }

            if (empty)
            {
                CopyComplete();
            }
        }

        /// <summary>
        /// When warnings or errors exist the dialog stays visible with them listed, so the user can
        /// cancel or retry with ForceOkCommand.
        /// </summary>
        private void CopyComplete()
        {
            IsLoading = false;

            if (!Warnings.Any() && !Errors.Any())
            {
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(true);
                IsVisible = false;
            }
        }

        /// <summary>
        /// Validates the preset against the module for its model number and returns the validation
        /// text, where null or whitespace means valid. Without force an invalid preset is left
        /// unapplied; with force it is applied anyway and the text is still returned. A new
        /// configurator export is created and disposed on each call.
        /// </summary>
        private string ApplyPreset(
            IDriveModuleLibraryPreset preset,
            DriveModule driveModule,
            bool force = false)
        {
            var targetsVersion = (Daltetia.Host.Infrastructure.IoC.SupportedModelTypes)driveModule.SourceDevice.DeviceInfo.ModelNo;
            using (var configurator = _configurator.CreateExport())
            {
                var cannotApply = configurator.Value.Validate(preset, driveModule, targetsVersion);

                if (!force && !string.IsNullOrWhiteSpace(cannotApply))
                {
                    return cannotApply;
                }

                configurator.Value.Apply(preset, driveModule, targetsVersion, false);
                return cannotApply;
            }
        }

        private void ShowForRespository(Tuple<PresetInfoViewModel, PresetViewModel> presetPair)
        {
            RepositoryToDeviceDirection = true;
            _presetInfo = presetPair.Item1;
            _presetViewModel = presetPair.Item2;

            // A missing preset view model publishes an unsuccessful commit instead of showing the
            // dialog.
            if (_presetViewModel != null)
            {
                RepositoryName = _presetViewModel.Node?.Name;
                RaisePropertyChanged(nameof(ModuleNames));
                IsVisible = true;
            }
            else
            {
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Clears only Warnings; Errors are cleared on the next Ok or folder selection.
        /// </summary>
        private void Cancel()
        {
            IsVisible = false;
            lock (_warningsLock)
            {
                Warnings.Clear();
            }

            _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
        }

        private void FolderSelected(Folder folder)
        {
            // The stored folder is the copy target for the device-to-repository direction and
            // supplies the name shown by ShowForDevicePresets.
            _folder = folder;
            RepositoryName = folder.Name;
            lock (_warningsLock)
            {
                Warnings.Clear();
            }

            lock (_errorsLock)
            {
                Errors.Clear();
            }
        }

        /// <summary>
        /// The list is only checked for being empty; the names shown come from the shared selection
        /// state. Reading _folder.Name requires a folder or library to have been selected
        /// beforehand.
        /// </summary>
        private void ShowForDevicePresets(List<DeviceModulePresetsViewModel> driveModules)
        {
            RepositoryToDeviceDirection = false;
            RaisePropertyChanged(nameof(ModuleNames));
            if (driveModules.Any())
            {
                RepositoryName = _folder.Name;
                IsVisible = true;
            }
            else
            {
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Detaches every handler and subscription made in the constructor and releases the copy
        /// provider export; disposedValue makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _copyModuleLtc.Value.CompleteDriveModule -= CopyComplete;
                    _copyModuleLtc.DisposeOf();

                    _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Unsubscribe(ShowForDevicePresets);
                    _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Unsubscribe(Hide);
                    _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Unsubscribe(ShowForRespository);
                    _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Unsubscribe(Hide);
                    _eventAggregator.GetEvent<FolderSelectedEvent>().Unsubscribe(FolderSelected);
                    _eventAggregator.GetEvent<LibrarySelectedEvent>().Unsubscribe(LibrarySelected);

                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
