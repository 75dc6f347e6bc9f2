/*
 * Drives the dialog that copies the selected drive modules between a repository and a device, in
 * one of two directions. Prism events open the dialog, setting the direction and remembering the
 * chosen preset, or hide it. Folder and library selection events record the target folder. The OK
 * commands snapshot the current module selection and run the copy on a background task. Toward the
 * device, the preset is validated and applied to each module in turn. Toward the repository, each
 * module goes to a shared copy provider whose completion events are counted down. Both paths end
 * in the parameterless CopyComplete, which closes the dialog and publishes a commit only when no
 * warnings or errors were collected.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.IoC;

using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

using Daltetia.OemModulePreset.Features.Module.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

using Daltetia.OemModulePreset.Features.Module.Events;

using DriveModuleModelConfigurator = Daltetia.Host.Infrastructure.Providers.DriveModuleModelConfigurator;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Non-Device To Device view model. The logic is much more simple than Device to Device level copy operations.
    /// </summary>
    [Export(typeof(RepositoryModulePresetsApplyViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryModulePresetsApplyViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Target folder for Device-to-Repository copies; set by FolderSelected and read by
        /// ShowForDevicePresets and by the copy loop in Ok.
        /// </summary>
        private Folder _folder;
        /// <summary>
        /// Preset node chosen by ShowForRespository; its root provider supplies the preset that Ok
        /// applies to devices.
        /// </summary>
        private PresetViewModel _presetViewModel;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        /// <summary>
        /// Replaced on every Ok that has modules to copy; CancelInProgress signals the most recent
        /// one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Its Subject.Id selects which preset Ok fetches from the repository provider.
        /// </summary>
        private PresetInfoViewModel _presetInfo;
        /// <summary>
        /// The four command fields are static, so every instance's command properties return the
        /// commands built by the most recently run constructor.
        /// </summary>
        private static ICommand _cancelCommand;
        private static ICommand _okCommand;
        private static ICommand _cancelInProgressCommand;
        private static ICommand _forceOkCommand;
        /// <summary>
        /// Supplies a fresh configurator for each ApplyPreset call; each export is disposed after
        /// one preset application.
        /// </summary>
        private readonly ExportFactory<DriveModuleModelConfigurator> _configurator;

        private readonly ExportFactory<CopyDriveModule2FolderLevelProvider> _copyModuleFactory;
        /// <summary>
        /// A single copy provider, created in the constructor and kept for the instance's lifetime;
        /// its CompleteDriveModule event drives the Device-to-Repository countdown.
        /// </summary>
        private readonly ExportLifetimeContext<CopyDriveModule2FolderLevelProvider> _copyModuleLtc;
        private bool _repositoryToDeviceDirection;
        /// <summary>
        /// _copyCount is the snapshot size taken in Ok and _copyProgress the modules processed so
        /// far; Progress turns them into a percentage.
        /// </summary>
        private int _copyCount;
        private int _copyProgress;
        private bool _isVisible = false;

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { this.SetProperty(ref _isVisible, value); }
        }

        /// <summary>
        /// Property backing field
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { this.SetProperty(ref _isLoading, value); }
        }

        /// <summary>
        /// Property backing field
        /// </summary>
        private int _progressValue;

        /// <summary>
        /// Gets the value indicating the progress.
        /// </summary>
        public int ProgressValue
        {
            get { return _progressValue; }
            set { this.SetProperty(ref _progressValue, value); }
        }

        /// <summary>
        /// Gets the warnings.
        /// </summary>
        public ObservableCollection<string> Warnings { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Gets the errors.
        /// </summary>
        public ObservableCollection<string> Errors { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Gets the module names.
        /// </summary>
        public string ModuleNames
        {
            get
            {
                // With no selection the label is empty; modules whose input is not an
                // IInputDspModel are skipped.
                if (_deviceModuleSelectionState.SelectedModules == null) return string.Empty;
                // Each name is the module's single BandInfoPath value, trimmed. SingleOrDefault
                // throws when a module holds more than one, and a missing path gives a null that
                // string.Join writes as an empty entry. Example: paths " Bass " and "Top" give
                // "Bass, Top".
                var names = _deviceModuleSelectionState.SelectedModules
                    .Select(m => m.Input)
                    .OfType<IInputDspModel>()
                    .Select(d => d.Values.OfType<BandInfoPath>().SingleOrDefault()?.Value?.Trim())
                    .ToList();
                return string.Join(", ", names);
            }
        }

        /// <summary>
        /// Property backing field
        /// </summary>
        private string _folderName;

        /// <summary>
        /// Gets the name of the repository.
        /// </summary>
        public string RepositoryName
        {
            get { return _folderName; }
            set { this.SetProperty(ref _folderName, value); }
        }

        /// <summary>
        /// Gets the arrow kind icon.
        /// </summary>
        public string ArrowKindIcon
        {
            get
            {
                return this._repositoryToDeviceDirection ? "ArrowRight" : "ArrowLeft";
            }
        }
        /// <summary>
        /// Gets the folder kind icon.
        /// </summary>
        public string FolderKindIcon
        {
            get
            {
                return this._repositoryToDeviceDirection ? "ViewModule" : "FolderOutline";
            }
        }

        /// <summary>
        /// Gets a value indicating whether direction <c>true</c> Repository->Device; <c>false</c> Device->Repository.
        /// </summary>
        public bool RepositoryToDeviceDirection
        {
            get { return _repositoryToDeviceDirection; }
            set
            {
                this.SetProperty(ref _repositoryToDeviceDirection, value);
                // Both icon properties derive from the direction, so bindings must be told that
                // they changed too.
                this.RaisePropertyChanged(nameof(this.ArrowKindIcon));
                this.RaisePropertyChanged(nameof(this.FolderKindIcon));
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
        }

        public ICommand OkCommand
        {
            get { return _okCommand; }
        }


        public ICommand CancelInProgressCommand
        {
            get { return _cancelInProgressCommand; }
        }

        /// <summary>
        /// Modules handed to the copy provider whose completion has not arrived yet; locked on
        /// itself because the worker task adds to it and completion callbacks remove from it.
        /// </summary>
        private readonly HashSet<DriveModule> _copiesInProgress = new HashSet<DriveModule>();
        /// <summary>
        /// These lock objects are registered with WPF in the constructor, so code that changes
        /// Warnings or Errors off the UI thread holds the matching one.
        /// </summary>
        private readonly object _warningsLock = new object();
        private readonly object _errorsLock = new object();
        public ICommand ForceOkCommand
        {
            get { return _forceOkCommand; }
        }


        [ImportingConstructor]
        internal RepositoryModulePresetsApplyViewModel(IEventAggregator eventAggregator, IDeviceModuleSelectionState deviceModuleSelectionState, ExportFactory<CopyDriveModule2FolderLevelProvider> copyModuleFactory, ExportFactory<DriveModuleModelConfigurator> configurator)
        {
            this._configurator = configurator;
            this._eventAggregator = eventAggregator;
            this._deviceModuleSelectionState = deviceModuleSelectionState;
            // Keeps ModuleNames in step with the explorer selection.
            this._deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            // Both show events set the direction and open the dialog; the two memory events only
            // hide it, through the Hide overloads that match their payload types.
            this._eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Subscribe(ShowForDevicePresets);
            this._eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Subscribe(Hide);

            this._eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Subscribe(ShowForRespository);
            this._eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Subscribe(Hide);


            // Folder and library selections are delivered on the UI thread, where they update
            // RepositoryName and clear the bound collections.
            this._eventAggregator.GetEvent<FolderSelectedEvent>().Subscribe(FolderSelected, ThreadOption.UIThread);
            this._eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibrarySelected, ThreadOption.UIThread);


            _cancelCommand = new DelegateCommand(Cancel);
            // OK and force-OK differ only in the force flag passed to Ok, which lets a preset be
            // applied even when validation reports a problem.
            _okCommand = new DelegateCommand(() => Ok(false));
            _forceOkCommand = new DelegateCommand(() => Ok(true));
            _cancelInProgressCommand = new DelegateCommand(CancelInProgress);
          

            this._copyModuleFactory = copyModuleFactory;
            // The provider is created once here, so Dispose detaches its completion handler before
            // releasing the export.
            this._copyModuleLtc = this._copyModuleFactory.CreateExport();
            this._copyModuleLtc.Value.CompleteDriveModule += CopyComplete;
            // Setup sync objects for collection change from background threads
            BindingOperations.EnableCollectionSynchronization(Warnings, _warningsLock);
            // Lets WPF bindings read Warnings and Errors while the worker task adds to them under
            // these locks.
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
            this.RaisePropertyChanged(nameof(this.ModuleNames));
        }

        /// <summary>
        /// A library is handled as the folder it wraps.
        /// </summary>
        private void LibrarySelected(LibraryViewModel model)
        {
            FolderSelected(model.Subject);
        }

        private void Progress(object sender, int e)
        {
            this._copyProgress++;
            // Integer percentage of processed modules, truncated: with 3 modules the values are
            // 33, 66 and 100.
            this.ProgressValue = (int)(100 * ((double)_copyProgress / _copyCount));
        }

        private void CancelInProgress()
        {
            // Only sets the flag; the loops check it before each module, so a module already in
            // flight still finishes.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        private void Ok(bool force = false)
        {
            // Messages from a previous run are cleared first, so CopyComplete judges only this
            // run.
            this.IsLoading = true;
            // Thread-safe clear for UI-bound collections from background threads
            lock (_warningsLock) { this.Warnings.Clear(); }
            lock (_errorsLock) { this.Errors.Clear(); }
            this.ProgressValue = 0;
            // Snapshot, so later selection changes do not alter the set being copied; a null
            // selection counts as empty.
            var selectedModulesSnapshot = _deviceModuleSelectionState?.SelectedModules?.ToList() ?? new List<DriveModule>();
            _copyCount = selectedModulesSnapshot.Count;
            if (_copyCount <= 0)
            {
                // Nothing to copy: with both lists just cleared, CopyComplete publishes a commit
                // and hides the dialog at once.
                CopyComplete();
            }
            else
            {
                // The loops below stop taking new modules after CancelInProgress.
                _cancellationTokenSource = new CancellationTokenSource();
                _copyProgress = 0;
                // The token passed to StartNew only stops a task that has not started yet; once
                // running, cancellation is seen only through the IsCancellationRequested checks in
                // the loops.
                Task.Factory.StartNew(() =>
                {
                    if (_repositoryToDeviceDirection)
                    {
                        try
                        {
                            // The preset is fetched once and applied to every module; a failed
                            // cast or fetch lands in the catch below and becomes an error.
                            var preset = ((ModuleConfig.IProvisionalPresetRepositoryProvider)_presetViewModel.Node.Root.Provider).FetchCurrent(_presetInfo.Subject.Id);
                            List<IDriveModule> provisionedPresets = new List<IDriveModule>();
                            foreach (var module in selectedModulesSnapshot)
                            {
                                // The warning keeps the dialog open after a cancel.
                                if (this._cancellationTokenSource.IsCancellationRequested)
                                {
                                    lock (_warningsLock) { Warnings.Add("Copy canceled before completion."); }
                                    break;
                                }
                                DriveModulePresetApplicationReason reason;
                                // A module that refuses the preset records its reason as an error
                                // and is skipped without a progress step.
                                var canApply = module.CanApply(preset, out reason);
                                if (!canApply)
                                {
                                    lock (_errorsLock) { Errors.Add($"{reason.ToString()}"); }
                                    continue;
                                }
                                var exception = ApplyPreset(preset, module, force);
                                // Under force the module counts as provisioned even when
                                // ApplyPreset returned a validation message, because ApplyPreset
                                // applied it anyway.
                                if (string.IsNullOrWhiteSpace(exception) | force)
                                {
                                    provisionedPresets.Add(module);
                                }
                                else
                                {
                                    // Failures become warnings naming the device and the module,
                                    // and any warning keeps the dialog open after CopyComplete.
                                    var warningMessage = $"{module.SourceDevice.Layout.DeviceName.Value} {module.LogicalName} failed to load - {exception}";
                                    lock (_warningsLock) { Warnings.Add(warningMessage); }
                                }

                                this.Progress(this, 0);
                            }
                            // Published with the modules applied so far, including after a cancel,
                            // because the break only leaves the loop.
                            this._eventAggregator.GetEvent<DriveModulesPresetLoaded>().Publish(provisionedPresets);
                        }
                        catch (Exception e)
                        {
                            lock (_errorsLock) { Errors.Add(e.Message); }
                        }
                        finally
                        {
                            // Runs on the worker thread whether the loop finished, broke or threw,
                            // so IsLoading is reset for this direction in every case.
                            CopyComplete();
                        }
                    }
                    else
                    {
                        // Device-to-Repository: completion is not reported here but by the
                        // provider's CompleteDriveModule event, counted down through
                        // _copiesInProgress.
                        foreach (var module in selectedModulesSnapshot)
                        {
                            if (this._cancellationTokenSource.IsCancellationRequested)
                            {
                                break;
                            }
                            // The payload carries the module's trimmed BandInfoPath as ActualName
                            // when the module has one.
                            var dd = new DriveModuleDragDropPayload(module);
                            var inputDspVm = module.Input as IInputDspModel;
                            var path = inputDspVm?.Values.OfType<BandInfoPath>().SingleOrDefault();
                            if (path != null) dd.ActualName = path.Value.Trim();
                            // Registered before the copy is dispatched, so the completion callback
                            // finds the module to remove.
                            lock (this._copiesInProgress) this._copiesInProgress.Add(module);

                            SafeGuiInvoker.TryInvoke(() =>
                            {
                                try
                                {
                                    // Copies into the folder recorded by FolderSelected; the call
                                    // is run through the GUI invoker.
                                    this._copyModuleLtc.Value.Apply(dd, this._folder);
                                }
                                catch (SecurityException e)
                                {
                                    // A SecurityException becomes a warning, and the module is
                                    // removed from the in-progress set directly so the countdown
                                    // can still reach zero.
                                    this.Warnings.Add(e.Message);
                                    CopyComplete(this, module);
                                }
                            }, true);
                        }
                    }
                }, _cancellationTokenSource.Token);
            }
        }

        private void CopyComplete(object sender, DriveModule driveModule)
        {
            bool allComplete = false;
            // The removal and the emptiness test share one lock so they see a consistent set; the
            // parameterless CopyComplete runs whenever a removal leaves the set empty.
            lock (this._copiesInProgress)
            {
                this._copiesInProgress.Remove(driveModule);
                allComplete = !this._copiesInProgress.Any();
            }
            if (allComplete) CopyComplete();
        }

        private void CopyComplete()
        {
            // When any warning or error was recorded the dialog stays open with loading cleared;
            // otherwise a successful commit is published and the dialog hides.
            this.IsLoading = false;
            if (!this.Warnings.Any() && !this.Errors.Any())
            {
                this._eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(true);
                this.IsVisible = false;
            }
        }

        /// <summary>
        /// Applies the configuration set in config type descriptor.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <param name="driveModule">The drive module.</param>
        /// <param name="force">if set to <c>true</c> [force].</param>
        /// <returns>System.String.</returns>
        private string ApplyPreset(IDriveModuleLibraryPreset preset, DriveModule driveModule, bool force = false)
        {
            // The device's model number is cast to SupportedModelTypes and passed to both Validate
            // and Apply.
            var modelType = (SupportedModelTypes)driveModule.SourceDevice.DeviceInfo.ModelNo;

            // A new configurator for each call, disposed when the using block ends.
            using (var cfgLtc = _configurator.CreateExport())
            {
                var exception = cfgLtc.Value.Validate(preset, driveModule, modelType);
                // Without force, a non-empty validation message stops the apply and is returned.
                // With force, the preset is applied anyway and the message is still returned, and
                // Ok then ignores it.
                if (!force && !string.IsNullOrWhiteSpace(exception))
                {
                    return exception;
                }
                cfgLtc.Value.Apply(preset, driveModule, modelType, false);
                return exception;
            }
        }

        private void ShowForRespository(Tuple<PresetInfoViewModel, PresetViewModel> presetPair)
        {
            // The direction is set before the null check, so the icons update either way; a
            // missing preset view model publishes a failed commit instead of showing the dialog.
            this.RepositoryToDeviceDirection = true;
            _presetInfo = presetPair.Item1;
            _presetViewModel = presetPair.Item2;
            if (_presetViewModel != null)
            {
                this.RepositoryName = this._presetViewModel.Node.Name;
                this.IsVisible = true;
            }
            else
                this._eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
        }

        private void Cancel()
        {
            this.IsVisible = false;
            // Only warnings are cleared here; errors remain until the next Ok or folder selection.
            lock (_warningsLock) { this.Warnings.Clear(); }
            this._eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
        }

        /// <summary>
        /// Folders the selected.
        /// </summary>
        /// <param name="folder">The folder.</param>
        private void FolderSelected(Folder folder)
        {
            this._folder = folder;
            this.RepositoryName = folder.Name;
            // Thread-safe clears for UI-bound collections
            lock (_warningsLock) { this.Warnings.Clear(); }
            lock (_errorsLock) { this.Errors.Clear(); }
        }

        private void ShowForDevicePresets(List<DeviceModulePresetsViewModel> driveModules)
        {
            this.RepositoryToDeviceDirection = false;
            // An empty module list publishes a failed commit without opening the dialog.
            if (driveModules.Any())
            {
                // Relies on FolderSelected or LibrarySelected having set _folder earlier; the name
                // comes from that folder, not from the event payload.
                this.RepositoryName = this._folder.Name;
                this.IsVisible = true;
            }
            else
            {
                this._eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }

        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue turns repeated calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Detaches the handler before releasing the provider export, then removes
                    // every subscription made in the constructor.
                    this._copyModuleLtc.Value.CompleteDriveModule -= this.CopyComplete;
                    _copyModuleLtc.DisposeOf();
                    this._eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Unsubscribe(ShowForDevicePresets);
                    this._eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Unsubscribe(Hide);

                    this._eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Unsubscribe(ShowForRespository);
                    this._eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Unsubscribe(Hide);


                    this._eventAggregator.GetEvent<FolderSelectedEvent>().Unsubscribe(this.FolderSelected);
                    this._eventAggregator.GetEvent<LibrarySelectedEvent>().Unsubscribe(LibrarySelected);

                    _deviceModuleSelectionState.SelectionChanged -= this.ExplorerSelectionChanged;

                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
