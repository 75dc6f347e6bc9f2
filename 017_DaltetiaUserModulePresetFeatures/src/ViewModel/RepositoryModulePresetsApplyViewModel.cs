/*
 * Drives a shared dialog that moves presets between the repository and drive modules in either
 * direction. Events set it up: ShowForRespository stores the preset and sets the direction flag
 * true, ShowForDevicePresets clears the flag, and FolderSelected and LibrarySelected record the
 * target folder. Ok snapshots the selected modules and works on a background task. With the flag
 * set, it validates and applies the library preset to each module through a configurator.
 * Otherwise it hands each module to the copy provider and waits for completion events. Both paths
 * end in CopyComplete, which commits only when no warnings or errors were collected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Properties;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(RepositoryModulePresetsApplyViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryModulePresetsApplyViewModel : BindableBase, IDisposable
    {
        #region Fields
        private bool _isVisible = false;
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
        /// <summary>
        /// One copy provider export is created in the constructor and kept until Dispose; its
        /// CompleteDriveModule event drives completion of the folder copies.
        /// </summary>
        private readonly ExportLifetimeContext<CopyDriveModule2FolderLevelProvider> _copyModuleProvider;
        private bool _repositoryToDeviceDirection;
        /// <summary>
        /// Modules handed to the copy provider and not yet reported complete; it is locked on
        /// itself because the copy loop and the completion handler both touch it.
        /// </summary>
        private readonly HashSet<DriveModule> _copiesInProgress = new HashSet<DriveModule>();
        private readonly object _warningsLock = new object();
        private readonly object _errorsLock = new object();
        private bool _isLoading;
        private int _progressValue;
        /// <summary>
        /// _copyCount and _copyProgress feed ProgressValue, and only the library-preset path
        /// advances them.
        /// </summary>
        private int _copyCount;
        private int _copyProgress;
        private bool _isDisposed;
        #endregion Fields

        #region ctor
        /// <summary>
        /// Folder and library selections are delivered on the UI thread, while the show and hide
        /// events run on the publisher's thread. Collection synchronization lets Warnings and
        /// Errors be filled from the background task under their locks.
        /// </summary>
        [ImportingConstructor]
        internal RepositoryModulePresetsApplyViewModel(IEventAggregator eventAggregator, IDeviceModuleSelectionState deviceModuleSelectionState, ExportFactory<CopyDriveModule2FolderLevelProvider> copyModuleFactory, ExportFactory<DriveModuleModelConfigurator> configurator)
        {
            _configurator = configurator;
            _eventAggregator = eventAggregator;
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Subscribe(ShowForDevicePresets);
            _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Subscribe(Hide);
            _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Subscribe(ShowForRespository);
            _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Subscribe(Hide);
            _eventAggregator.GetEvent<FolderSelectedEvent>().Subscribe(FolderSelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibrarySelected, ThreadOption.UIThread);
            _cancelCommand = new DelegateCommand(Cancel);
            // OK and force-OK run the same Ok method; force keeps validation messages from
            // blocking the apply.
            _okCommand = new DelegateCommand(() => Ok());
            _forceOkCommand = new DelegateCommand(() => Ok(true));
            _cancelInProgressCommand = new DelegateCommand(CancelInProgress);
            _copyModuleProvider = copyModuleFactory.CreateExport();
            _copyModuleProvider.Value.CompleteDriveModule += CopyComplete;
            BindingOperations.EnableCollectionSynchronization(Warnings, _warningsLock);
            BindingOperations.EnableCollectionSynchronization(Errors, _errorsLock);
        }
        #endregion ctor

        #region Properties
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public ObservableCollection<string> Warnings { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Errors { get; } = new ObservableCollection<string>();

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public int ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        /// <summary>
        /// Built from the current selection each time it is read; selection changes only raise the
        /// notification. Names are joined by ", ", or the NoModulesSelected resource is shown when
        /// none remain.
        /// </summary>
        public string ModuleNames
        {
            get
            {
                var moduleNames = SelectedModuleNames();
                return moduleNames.Any()
                    ? string.Join(", ", moduleNames)
                    : Properties.Resources.NoModulesSelected;
            }
        }

        public string PresetLoadSaveLabel => _repositoryToDeviceDirection ? "Save to folder" : "Load to module";

        public string RepositoryName
        {
            get => _folderName;
            set => SetProperty(ref _folderName, value);
        }

        public string ArrowKindIcon => _repositoryToDeviceDirection ? "ArrowRight" : "ArrowLeft";

        public string FolderKindIcon => _repositoryToDeviceDirection ? "ViewModule" : "FolderOutline";

        /// <summary>
        /// The icons depend on the direction, so their notifications are raised along with it.
        /// </summary>
        public bool RepositoryToDeviceDirection
        {
            get => _repositoryToDeviceDirection;
            set
            {
                SetProperty(ref _repositoryToDeviceDirection, value);
                RaisePropertyChanged(nameof(ArrowKindIcon));
                RaisePropertyChanged(nameof(FolderKindIcon));
            }
        }

        public ICommand CancelCommand => _cancelCommand;
        public ICommand OkCommand => _okCommand;
        public ICommand CancelInProgressCommand => _cancelInProgressCommand;
        public ICommand ForceOkCommand => _forceOkCommand;
        #endregion Properties

        #region Methods
        /// <summary>
        /// There is one Hide overload per event payload type, and both only hide the dialog.
        /// </summary>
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
        /// Combines the trimmed device name and logical name: "Amp" and " In 1 " give "Amp In 1".
        /// With either blank only the other is used, and with both blank the result is blank and
        /// SelectedModuleNames drops it.
        /// </summary>
        private static string ModuleName(DriveModule module)
        {
            var deviceName = module?.SourceDevice?.Layout?.DeviceName?.Value?.Trim();
            var logicalName = module?.Input?.LogicalName?.Trim();

            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return logicalName;
            }

            return string.IsNullOrWhiteSpace(logicalName) ? deviceName : $"{deviceName} {logicalName}";
        }

        /// <summary>
        /// A library is handled as its Subject folder.
        /// </summary>
        private void LibrarySelected(LibraryViewModel model)
        {
            FolderSelected(model.Subject);
        }

        /// <summary>
        /// Counts up. With _copyCount 4 the calls give 25, 50, 75, 100. Modules rejected by
        /// CanApply never call this, so the value stops below 100 when any are skipped.
        /// _copyCount is never 0 here, because Ok returns before starting work.
        /// </summary>
        private void Progress(object sender, int e)
        {
            _copyProgress++;
            ProgressValue = (int)(100.0 * ((double)_copyProgress / _copyCount));
        }

        private void CancelInProgress()
        {
            // Only signals the token; the loops in Ok notice it before their next module.
            _cancellationTokenSource?.Cancel();
        }

        private void Ok(bool force = false)
        {
            // IsLoading stays true until CopyComplete runs, on either path.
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

            // Take a stable snapshot: the selection set can change (or be cleared) while the copy
            // task is running.
            var selectedModulesSnapshot = _deviceModuleSelectionState?.SelectedModules?.ToList() ?? new List<DriveModule>();
            _copyCount = selectedModulesSnapshot.Count;

            // With nothing selected, CopyComplete sees the lists just cleared, so it publishes a
            // commit and hides the dialog at once.
            if (_copyCount <= 0)
            {
                //nothing completed so nothing to do
                CopyComplete();
                return;
            }

            // The previous token source is released before a new one replaces it for this run.
            _cancellationTokenSource?.DisposeOf();
            // Cancelled only through CancelInProgressCommand. After that, both loops
            // stop before the next module. Because the same token goes to StartNew, a token that
            // is already cancelled when the task is scheduled keeps the body from running at all.
            _cancellationTokenSource = new CancellationTokenSource();

            _copyProgress = 0;
            Task.Factory.StartNew(() =>
            {
                // The direction flag is read inside the task, so its value when the task starts
                // decides the path.
                if (_repositoryToDeviceDirection)
                {
                    try
                    {
                        // Needs _presetViewModel and _presetInfo from ShowForRespository; the
                        // preset is fetched once by id and reused for every module. A disposed
                        // source surfaces as ObjectDisposedException and gets its own message
                        // below.
                        IDriveModuleLibraryPreset preset = ((IProvisionalPresetRepositoryProvider)_presetViewModel.Node.Root.Provider).FetchCurrent(_presetInfo.Subject.Id);
                        var succeededModules = new List<IDriveModule>();
                        foreach (var driveModule in selectedModulesSnapshot)
                        {
                            // Checked only between modules, so the module already being applied
                            // runs to its end. The warning keeps the dialog open.
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                lock (_warningsLock)
                                {
                                    Warnings.Add("Copy canceled before completion.");
                                }
                                break;
                            }

                            // A module that CanApply rejects is recorded in Errors with its
                            // message and skipped.
                            if (!driveModule.CanApply(preset, out var message))
                            {
                                lock (_errorsLock)
                                {
                                    Errors.Add(message.ToString());
                                }
                                continue;
                            }

                            var validationResult = ApplyPreset(preset, driveModule, force);
                            // With force, every module that reaches here counts as succeeded even
                            // if validation reported problems; otherwise a non-blank result
                            // becomes a warning naming the device and module.
                            if (string.IsNullOrWhiteSpace(validationResult) || force)
                            {
                                succeededModules.Add(driveModule);
                            }
                            else
                            {
                                lock (_warningsLock)
                                {
                                    Warnings.Add($"{driveModule.SourceDevice.Layout.DeviceName.Value} {driveModule.LogicalName} failed to load - {validationResult}");
                                }
                            }

                            Progress(this, 0);
                        }

                        // Published even after a cancel, with only the modules done up
                        // to that point. It is published from the background thread.
                        _eventAggregator.GetEvent<DriveModulesPresetLoaded>().Publish(succeededModules);
                    }
                    catch (ObjectDisposedException ode)
                    {
                        ReportApplyFailure(ode, "Failed to load the preset from the library - it may have been deleted or is unavailable.");
                    }
                    catch (Exception ex)
                    {
                        ReportApplyFailure(ex, "Failed to apply the preset to the selected modules.");
                    }
                    finally
                    {
                        // finally makes IsLoading drop and the result settle even when fetching or
                        // applying throws.
                        CopyComplete();
                    }
                }
                else
                {
                    // This path does not update ProgressValue; completion comes from the copy
                    // provider's CompleteDriveModule events instead.
                    foreach (var module in selectedModulesSnapshot)
                    {
                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            break;
                        }

                        var payload = new DriveModuleDragDropPayload(module);
                        // For DSP inputs the payload carries the trimmed BandInfoPath value as its
                        // name; SingleOrDefault throws if there is more than one.
                        if (module.Input is IInputDspModel inputDspModel)
                        {
                            var bandInfoPath = inputDspModel.Values.OfType<BandInfoPath>().SingleOrDefault();
                            if (bandInfoPath != null)
                            {
                                payload.ActualName = bandInfoPath.Value.Trim();
                            }
                        }

                        // The module is tracked before Apply so that its completion event finds it
                        // in the set; a module listed twice is tracked once.
                        lock (_copiesInProgress)
                        {
                            _copiesInProgress.Add(module);
                        }

                        SafeGuiInvoker.TryInvoke(() => _copyModuleProvider.Value.Apply(payload, _folder), true);
                    }
                }
            }, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// The user message goes into Errors, which keeps the dialog open in CopyComplete, while
        /// the exception itself is published for logging.
        /// </summary>
        private void ReportApplyFailure(Exception exception, string userMessage)
        {
            lock (_errorsLock)
            {
                Errors.Add(userMessage);
            }

            _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
            {
                Exception = exception,
                Title = "Preset Apply Failed",
                Details = "Failed to apply the library preset to the selected modules."
            });
        }

        private void CopyComplete(object sender, DriveModule driveModule)
        {
            // Removes the finished module and counts what is left under the lock; the last
            // completion finishes the run.
            var moduleCount = 0;

            lock (_copiesInProgress)
            {
                _copiesInProgress.Remove(driveModule);
                moduleCount = _copiesInProgress.Count();
            }

            if (moduleCount == 0)
            {
                CopyComplete();
            }
        }

        private void CopyComplete()
        {
            IsLoading = false;

            // Any warning or error leaves the dialog visible so it can be read; only a clean run
            // commits and hides.
            if (!Warnings.Any() && !Errors.Any())
            {
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(true);
                IsVisible = false;
            }
        }

        /// <summary>
        /// Each call makes and disposes its own configurator, and the model is the device's ModelNo
        /// cast to SupportedModelTypes. A non-blank validation result stops the apply unless force
        /// is set. With force, the preset is applied and the result is still returned, which Ok
        /// then ignores.
        /// </summary>
        private string ApplyPreset(IDriveModuleLibraryPreset preset, DriveModule driveModule, bool force = false)
        {
            var model = (SupportedModelTypes)driveModule.SourceDevice.DeviceInfo.ModelNo;
            using (var configurator = _configurator.CreateExport())
            {
                var validationResult = configurator.Value.Validate(preset, driveModule, model);
                if (!force && !string.IsNullOrWhiteSpace(validationResult))
                {
                    return validationResult;
                }

                configurator.Value.Apply(preset, driveModule, model, false);
                return validationResult;
            }
        }

        private void ShowForRespository(Tuple<PresetInfoViewModel, PresetViewModel> presetPair)
        {
            RepositoryToDeviceDirection = true;
            _presetInfo = presetPair.Item1;
            _presetViewModel = presetPair.Item2;
            // Item1 is stored even when Item2 is null; a null preset view model closes the dialog
            // with a false commit instead of showing it.
            if (_presetViewModel != null)
            {
                RepositoryName = _presetViewModel.Node?.Name;
                RaisePropertyChanged(nameof(ModuleNames));
                IsVisible = true;
            }
            else
            {
                //nothing selected -> close the dialog
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

        private void Cancel()
        {
            // Hides the dialog and publishes a false commit; Errors are left as they are.
            IsVisible = false;
            lock (_warningsLock)
            {
                Warnings.Clear();
            }

            _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
        }

        private void FolderSelected(Folder folder)
        {
            // Records the folder that the module copies are written into and clears old messages;
            // visibility is not changed.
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

        private void ShowForDevicePresets(List<DeviceModulePresetsViewModel> driveModules)
        {
            RepositoryToDeviceDirection = false;

            RaisePropertyChanged(nameof(ModuleNames));

            // The list is only tested for emptiness, and Ok takes the modules from the selection
            // state. _folder must already be set, since its Name is read.
            if (driveModules.Any())
            {
                RepositoryName = _folder.Name;
                IsVisible = true;
            }
            else
            {
                //nothing selected -> close the dialog
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

        private void Dispose(bool disposing)
        {
            // Detaches every subscription made in the constructor and releases the copy provider
            // export and the token source; repeat calls do nothing.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _copyModuleProvider.Value.CompleteDriveModule -= CopyComplete;
                    _copyModuleProvider.DisposeOf();
                    _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Unsubscribe(ShowForDevicePresets);
                    _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Unsubscribe(Hide);
                    _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Unsubscribe(ShowForRespository);
                    _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Unsubscribe(Hide);
                    _eventAggregator.GetEvent<FolderSelectedEvent>().Unsubscribe(FolderSelected);
                    _eventAggregator.GetEvent<LibrarySelectedEvent>().Unsubscribe(LibrarySelected);
                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                    _cancellationTokenSource?.DisposeOf();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods
    }
}
