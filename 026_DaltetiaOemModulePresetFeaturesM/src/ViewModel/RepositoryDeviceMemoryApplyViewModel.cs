/*
 * Coordinates a dialog that copies device preset memory between connected devices and a preset
 * repository folder, in either direction. Prism events supply the selected folder and devices and
 * open or hide the dialog. The Ok command starts a background task under a timed cancellation
 * token. Going from repository to device, the task writes slots device by device and then
 * finishes. Going from device to repository, the task hands each device to a copy provider whose
 * CompleteDevice events are tracked through shared dictionaries, and the run finishes once no
 * device is pending or in flight. Both paths end in CopyComplete(), which publishes a successful
 * commit only when no warning or error was recorded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModulePreset.Infrastructure.Exceptions;
using Daltetia.OemModulePreset.Features.Module.DevicePresets;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Providers;
using Daltetia.Host.Infrastructure.Events;
using RootFolder = Daltetia.ModuleConfig.RootFolder;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// One shared instance serves every importer, so its state persists across every opening of the
    /// dialog.
    /// </summary>
    [Export(typeof(RepositoryDeviceMemoryApplyViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryDeviceMemoryApplyViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Holds the devices of the current selection. It is set by MultipleDevicesSelected and
        /// read by Ok and the background task.
        /// </summary>
        private List<IDevice> _devices;
        /// <summary>
        /// The folder last chosen in the library. _respositoryTargetFolder is derived from it by
        /// UpdateRepositoryFolder.
        /// </summary>
        private Folder _selectedFolder;
        /// <summary>
        /// The folder that is read from when writing to devices, or that new device folders are
        /// added under when saving from devices.
        /// </summary>
        private Folder _respositoryTargetFolder;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICollectionView _devicesView;
        private readonly ICommand _cancelCommand;
        private readonly ICommand _okCommand;
        private readonly ICommand _forceOkCommand;
        private readonly ICommand _cancelInProgressCommand;
        /// <summary>
        /// The copy provider is created once in the constructor. Its CompleteDevice and Progress
        /// events stay hooked until Dispose.
        /// </summary>
        private ExportLifetimeContext<CopyDevicePreset2FolderLevelProvider> _copyDeviceProvider;
        private string _folderName;
        private readonly ExportFactory<IPresetBuilder> _presetBuilderExportFactory;
        private readonly ExportFactory<DriveModuleModelConfigurator> _configurator;
        private bool _repositoryToDeviceDirection;
        private bool _isLoading;
        private int _progressValue;
        /// <summary>
        /// The expected number of progress ticks for a run, counted as 50 per device. It is the
        /// divisor in Progress.
        /// </summary>
        private int _copyCount;
        /// <summary>
        /// Counts the progress ticks seen since Ok reset it to zero.
        /// </summary>
        private int _copyProgress;
        /// <summary>
        /// Replaced on every Ok. CopyComplete() disposes it and sets it to null, so
        /// CancelInProgress does nothing while no run is active.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isDisposed;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                SetProperty(ref _progressValue, value);
            }
        }

        public ObservableCollection<string> Warnings { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> Errors { get; } = new ObservableCollection<string>();

        public string RepositoryName
        {
            get => _folderName;
            set
            {
                SetProperty(ref _folderName, value);
                // PromptText shows the folder name, so it has to be raised again here.
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        public List<IDevice> Devices
        {
            get => _devices;
            set
            {
                _devices = value;
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        private bool _isVisible = false;

        private ObservableCollection<DeviceTitleViewModel> _deviceTitles = new ObservableCollection<DeviceTitleViewModel>();

        /// <summary>
        /// The arrow points right when repository data is written to devices, and left when device
        /// memory is saved into the repository.
        /// </summary>
        public string ArrowKindIcon => _repositoryToDeviceDirection ? "ArrowRight" : "ArrowLeft";

        public string FolderKindIcon => _repositoryToDeviceDirection ? "FolderTableOutline" : "FolderOutline";

        public string PromptText
        {
            get
            {
                // The names come from the title view models, not from Devices, so the text follows
                // what MultipleDevicesSelected built.
                var deviceNames = string.Join(", ", _deviceTitles.Select(d => d.DeviceName));
                return _repositoryToDeviceDirection
                    ? $"This will overwrite the device memory of [{deviceNames}]. Are you sure you want to do this?"
                    : $"Save device memory of [{deviceNames}] into preset library under folder [{RepositoryName}]";
            }
        }

        public bool RepositoryToDeviceDirection
        {
            get => _repositoryToDeviceDirection;
            set
            {
                SetProperty(ref _repositoryToDeviceDirection, value);
                RaisePropertyChanged(nameof(ArrowKindIcon));
                RaisePropertyChanged(nameof(FolderKindIcon));
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        public ICollectionView DevicesView => _devicesView;

        public ICommand CancelCommand => _cancelCommand;

        public ICommand OkCommand => _okCommand;

        public ICommand ForceOkCommand => _forceOkCommand;

        public ICommand CancelInProgressCommand => _cancelInProgressCommand;

        /// <summary>
        /// Maps each device that has been handed to the copy provider to the folder created for it.
        /// Entries are removed when that device's CompleteDevice event arrives.
        /// </summary>
        private readonly Dictionary<IDevice, Folder> _copiesInProgress = new Dictionary<IDevice, Folder>();

        /// <summary>
        /// Collects the folders of devices whose copy reported exceptions. CopyComplete() removes
        /// them from the target folder.
        /// </summary>
        private readonly Dictionary<IDevice, Folder> _failedCopies = new Dictionary<IDevice, Folder>();

        /// <summary>
        /// Devices of a device-to-repository run that are not yet handed to the provider. The set
        /// is also used as its own lock.
        /// </summary>
        private readonly HashSet<IDevice> _devicesToCopy = new HashSet<IDevice>();
        /// <summary>
        /// These lock objects are registered with WPF binding in the constructor, so every add or
        /// clear from a background thread has to take the matching lock.
        /// </summary>
        private readonly object _warningsLock = new object();
        private readonly object _errorsLock = new object();

        [ImportingConstructor]
        internal RepositoryDeviceMemoryApplyViewModel(IEventAggregator eventAggregator
            , ExportFactory<CopyDevicePreset2FolderLevelProvider> copyDeviceFactory
            , ExportFactory<IPresetBuilder> presetBuilderExportFactory
            , ExportFactory<DriveModuleModelConfigurator> configurator)
        {
            _configurator = configurator;
            _presetBuilderExportFactory = presetBuilderExportFactory;
            _eventAggregator = eventAggregator;
            // The folder handlers run on the publishing thread, so _selectedFolder is already
            // current when a later Show event arrives.
            _eventAggregator.GetEvent<FolderSelectedEvent>().Subscribe(FolderSelected, ThreadOption.PublisherThread);
            _eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibrarySelected, ThreadOption.PublisherThread);
            _eventAggregator.GetEvent<MultiplePresetDevicesSelectedEvent>().Subscribe(MultipleDevicesSelected);
            _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Subscribe(ShowForDevice);
            // Opening the module preset dialogs hides this one.
            _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Subscribe(_ => IsVisible = false);
            _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Subscribe(ShowForRespository);
            _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Subscribe(_ => IsVisible = false);

            _cancelCommand = new DelegateCommand(Cancel);
            _okCommand = new DelegateCommand(() => Ok());
            _forceOkCommand = new DelegateCommand(() => Ok(true));
            _cancelInProgressCommand = new DelegateCommand(CancelInProgress);

            // Progress ticks and per-device results from the provider are routed to the handlers
            // below.
            _copyDeviceProvider = copyDeviceFactory.CreateExport();
            _copyDeviceProvider.Value.CompleteDevice += CopyComplete;
            _copyDeviceProvider.Value.Progress += Progress;

            _devicesView = CollectionViewSource.GetDefaultView(_deviceTitles);

            // This lets the background task add messages while the UI is bound to these
            // collections, provided it takes the same lock.
            BindingOperations.EnableCollectionSynchronization(Warnings, _warningsLock);
            BindingOperations.EnableCollectionSynchronization(Errors, _errorsLock);
        }

        private void CancelInProgress()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// The event argument is ignored, and each call counts as one tick. For example, 2 devices
        /// give _copyCount 100, so after 25 ticks ProgressValue becomes 25.
        /// </summary>
        private void Progress(object sender, int e)
        {
            _copyProgress++;
            ProgressValue = (int)(((double)_copyProgress / _copyCount) * 100);
        }

        /// <summary>
        /// Choosing a library is handled as choosing its subject folder.
        /// </summary>
        private void LibrarySelected(LibraryViewModel model)
        {
            FolderSelected(model.Subject);
        }

        /// <summary>
        /// Old title view models are disposed before they are replaced, and one new title is built
        /// per device in the list.
        /// </summary>
        private void MultipleDevicesSelected(List<IDevice> list)
        {
            Devices = list;
            _deviceTitles.ToList().ForEach(i => i.DisposeOf());
            _deviceTitles.Clear();
            foreach (var device in list)
            {
                _deviceTitles.Add(new DeviceTitleViewModel(device));
            }
        }

        /// <summary>
        /// The direction is set before FolderSelected runs, so UpdateRepositoryFolder targets the
        /// selected folder itself rather than its parent.
        /// </summary>
        private void ShowForRespository(Folder folder)
        {
            RepositoryToDeviceDirection = true;
            if (folder is not null)
            {
                FolderSelected(folder);
                IsVisible = true;
                lock (_warningsLock)
                {
                    Warnings.Clear();
                }

                lock (_errorsLock)
                {
                    Errors.Clear();
                }
            }
            else
            {
                // A null folder produces no dialog and reports a commit that did not happen.
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

        /// <summary>
        /// The force flag comes from ForceOkCommand. It is passed down as proceedWithSoftWarnings,
        /// so slots are written even when validation warnings exist.
        /// </summary>
        private void Ok(bool force = false)
        {
            lock (_warningsLock)
            {
                Warnings.Clear();
            }

            lock (_errorsLock)
            {
                Errors.Clear();
            }

            // Without a target folder nothing runs, and the error stays visible in the dialog.
            if (_respositoryTargetFolder is null)
            {
                lock (_errorsLock)
                {
                    Errors.Add("No target folder is selected.");
                }
            }
            else
            {
                IsLoading = true;
                ProgressValue = 0;
                // Each device is counted as 50 progress ticks. For 2 devices that is 100.
                _copyCount = Devices.Count * 50;
                _cancellationTokenSource?.DisposeOf();
                // The timeout grows with the work. For 2 devices, (5000 + 100 * 100) * 2 = 30000
                // ms, after which the token cancels the run.
                _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds((5000 + (_copyCount * 100)) * 2));
                _copyProgress = 0;
                // Tracking from the previous run is cleared here, before the background task
                // starts filling it again.
                _failedCopies.Clear();
                _copiesInProgress.Clear();
                _devicesToCopy.Clear();

                // The task is not awaited. RunCancellable reports its own failures through
                // Warnings and Errors and finishes through CopyComplete().
                _ = RunCancellable(force).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Every exit path calls CopyComplete(), either directly or through the provider's
        /// completion events, so IsLoading is always reset.
        /// </summary>
        private async Task RunCancellable(bool force)
        {
            try
            {
                // If the token is already cancelled, StartNew gives a cancelled task and the await
                // throws OperationCanceledException.
                var longRunningTask = Task.Factory.StartNew(() =>
                {
                    if (RepositoryToDeviceDirection)
                    {
                        // Cancellation is checked only between devices. A device whose slots are
                        // being written is finished first.
                        foreach (var device in Devices)
                        {
                            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                            StoreRespositoryMemoryFolderOnDevice(_respositoryTargetFolder,
                                device,
                                _presetBuilderExportFactory,
                                _configurator,
                                Warnings,
                                Errors,
                                _warningsLock,
                                _errorsLock,
                                () => Progress(this, 0),
                                force);
                        }
                        // This path is synchronous and does not use the provider, so it finishes
                        // directly.
                        CopyComplete();
                    }
                    else
                    {
                        // The pending set is filled before the loop, so a completion event that
                        // arrives early still sees devices waiting.
                        lock (_devicesToCopy)
                        {
                            Devices.ToList().ForEach(i => _devicesToCopy.Add(i));
                        }
                        var folder = _respositoryTargetFolder;
                        var rootFolder = folder?.Root;
                        // The whole run is grouped into one batch on the root folder. The finally
                        // block ends the batch even when cancellation throws.
                        rootFolder?.BeginBatch();
                        try
                        {
                            while (_devicesToCopy.Any())
                            {
                                IDevice device = null;
                                lock (_devicesToCopy)
                                {
                                    device = _devicesToCopy.First();
                                }
                                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                                // Each device slot is copied into a drag-drop preset snapshot that
                                // holds its name, lock flag, slot number, data and component
                                // indices.
                                var presets = device.Layout.Presets.Select(d => new DevicePresetName(d))
                                                                   .Select(d => new DeviceDragDropPreset
                                                                   {
                                                                       Name = d.PresetName,
                                                                       LockedFlag = d.LockedFlag,
                                                                       SlotNumber = d.SlotNumber,
                                                                       PresetData = d.GetPresetData(),
                                                                       PresetComponentNameIndices = d.PresetComponentNameIndices
                                                                   })
                                                                   .ToList();
                                // A folder named after the device is added under the target and
                                // marked as a device folder. UpdateRepositoryFolder looks at that
                                // mark.
                                var sourceFolder = _respositoryTargetFolder.AddFolder(device.Layout.DeviceName.Value, true);
                                sourceFolder.IsDeviceFolder = true;
                                // The device is added to the in-flight map before it leaves the
                                // pending set, and both steps happen under the map's lock.
                                // CopyComplete(sender, e) reads both collections under that same
                                // lock, so it can never see both empty while this device is still
                                // moving between them.
                                lock (_copiesInProgress)
                                {
                                    _copiesInProgress[device] = sourceFolder;
                                    lock (_devicesToCopy)
                                    {
                                        _devicesToCopy.Remove(device);
                                    }
                                }
                                // Completion is reported through the provider's CompleteDevice
                                // event. The loop does not wait for it before taking the next
                                // device.
                                _copyDeviceProvider.Value.Apply(presets, device, sourceFolder, _cancellationTokenSource.Token);
                            }
                        }
                        finally
                        {
                            rootFolder?.EndBatch();
                        }
                    }
                }, _cancellationTokenSource.Token);
                // The await resumes on the captured context, so the catch blocks run there.
                await longRunningTask.ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // The added warning keeps the dialog open after CopyComplete(), because that
                // method hides it only when no messages exist.
                lock (_warningsLock)
                {
                    Warnings.Add("Copy canceled before completion.");
                }
                CopyComplete();
            }
            catch (Exception ex)
            {
                lock (_errorsLock)
                {
                    Errors.Add(ex.Message);
                }
                CopyComplete();
            }
        }

        /// <summary>
        /// Events for devices that are not in flight are ignored, such as an event that arrives
        /// after the maps were cleared for a new run.
        /// </summary>
        private void CopyComplete(object sender, CopyDevicePreset2FolderResult e)
        {
            var device = e.Device;
            bool copyInProgress;
            Folder copyFolder;
            lock (_copiesInProgress)
            {
                if (!_copiesInProgress.TryGetValue(device, out copyFolder))
                {
                    return;
                }
                _copiesInProgress.Remove(device);
                // The remaining work is measured under the lock, right after this device is
                // removed, so only the handler for the last device sees it as zero.
                copyInProgress = _copiesInProgress.Any() || _devicesToCopy.Any();
            }
            if (e.Exceptions.Any())
            {
                lock (_errorsLock)
                {
                    Errors.AddRange(e.Exceptions.Select(i => i.Message));
                }
                lock (_failedCopies)
                {
                    // The folder is remembered so that CopyComplete() can remove the partial
                    // folder from the target.
                    _failedCopies[device] = copyFolder;
                }
            }
            else
            {
                // Only successful copies are announced as added folders.
                _respositoryTargetFolder.NotifyFolderAdded(copyFolder);
            }
            if (!copyInProgress && !_devicesToCopy.Any())
            {
                CopyComplete();
            }
        }

        /// <summary>
        /// Resets the progress UI and releases the token. It then removes failed device folders and
        /// closes the dialog with a successful commit only if no warning or error is present.
        /// </summary>
        private void CopyComplete()
        {
            IsLoading = false;
            ProgressValue = 0;
            _cancellationTokenSource?.DisposeOf();
            _cancellationTokenSource = null;
            lock (_failedCopies)
            {
                // These removals happen on every finish, including a cancelled or failed run.
                foreach (var folder in _failedCopies.Values)
                    _respositoryTargetFolder.Remove(folder);
            }
            if (Warnings.Any() is false && Errors.Any() is false)
            {
                IsVisible = false;
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(true);
            }
        }

        /// <summary>
        /// Writes the presets of a repository folder into a device's slots. Presets with a slot
        /// number go to that slot, and presets with slot number 0 go to slots that are empty and
        /// not claimed. Errors stop the device before anything is written. Warnings stop the writes
        /// unless proceedWithSoftWarnings is set.
        /// </summary>
        private static void StoreRespositoryMemoryFolderOnDevice(Folder repositorySourceFolder,
            IDevice device,
            ExportFactory<IPresetBuilder> presetBuilderExportFactory,
            ExportFactory<DriveModuleModelConfigurator> configurator,
            ObservableCollection<string> warnings,
            ObservableCollection<string> errors,
            object warningsLock,
            object errorsLock,
            Action progressCb,
            bool proceedWithSoftWarnings = false)
        {
            var providerFactory = (IMasterDriveModulePresetLibraryProvider) repositorySourceFolder.Root.Provider;
            // Only direct preset items of the folder count. With none, the device is left
            // untouched.
            var presets = repositorySourceFolder.SubItems.OfType<DriveModulePresetInfo>().ToList();
            if (!presets.Any())
                return;
            var devicePresets = device.Layout.Presets;
            var presetNames = new ObservableCollection<DevicePresetName>();
            foreach (var preset in devicePresets)
            {
                presetNames.Add(new DevicePresetName(preset));
            }

            var sortedDeviceSlotPresets = presetNames.ToList();

            // Negative slot numbers fall into neither this list nor unassignedSlots, so those
            // presets are skipped.
            var nonEmptySlots = presets.Where(i => i.SlotNumber >= 1).ToList();
            // At most 8 duplicate groups are taken, and 7 of them are shown. For example,
            // duplicates at slots 1 to 9 give 8 groups, so slots 1 to 7 are listed followed by ",
            // ...".
            var duplicateSlotNumberPresets = nonEmptySlots.GroupBy(i => i.SlotNumber).Where(i => i.Count() > 1).Take(8);
            if (duplicateSlotNumberPresets.Any())
            {
                var trailer = duplicateSlotNumberPresets.Count() > 7 ? ", ..." : string.Empty;
                lock (errorsLock)
                {
                    errors.Add($"Duplicate Slot numbers  [{string.Join(", ", duplicateSlotNumberPresets.Select(i => i.Key).Take(7))}{trailer}] not allowed");
                }
            }

            var unassignedSlots = presets.Where(i => i.SlotNumber == 0).ToList();
            // A slot is free only if it is empty on the device and no repository preset names that
            // slot number. For example, empty slots 3 and 5 plus a preset that asks for slot 5
            // leave only slot 3.
            var unoccupiedSlots = sortedDeviceSlotPresets.Where(i => i.IsEmpty && nonEmptySlots.All(p => p.SlotNumber != i.SlotNumber)).ToList();
            if (unassignedSlots.Count > unoccupiedSlots.Count)
            {
                lock (errorsLock)
                {
                    errors.Add("There are too few empty slots to place preset with no slot numbers");
                }
            }

            // The error list is shared across devices and is cleared only in Ok or on show. An
            // error from an earlier device in the same run therefore also stops this one.
            if (errors.Any())
                return;
            // This is an inner join on slot number, so a preset whose slot number does not exist
            // on the device is dropped without a message.
            var jointList = nonEmptySlots.Join(presetNames, r => r.SlotNumber, p => p.SlotNumber, (r, p) => new { Required = r, Current = p }).ToList();

            var model = (SupportedModelTypes) device.DeviceInfo.ModelNo;
            var firstInput = device.Layout.InputChannels.First();
            // Validation uses a drive module built from the first input channel and, if present,
            // the output DSP routed to it.
            var driveModule = new DriveModule(device, firstInput);
            var firstOutput = device.Layout.OutputDsps.FirstOrDefault(i => i.Route.Value == firstInput.ChannelNo);
            if (firstOutput != null)
            {
                driveModule.Add(firstOutput);
            }
            using (var vm = configurator.CreateExport())
            using (var add = presetBuilderExportFactory.CreateExport())
            {
                foreach (var join in jointList)
                {
                    DriveModulePresetInfo requiredPrst = join.Required;
                    // Presets with more than 4 outputs get a warning and are never written, even
                    // when forced.
                    if(requiredPrst.OutputCount > 4)
                    {
                        lock (warningsLock)
                        {
                            warnings.Add($"Preset {requiredPrst.Name} has more than 4 outputs. Presets with more than 4 outputs are not supported in device memory.");
                        }
                        continue;
                    }
                    var presetName = join.Current;
                    var preset = providerFactory.FetchById(requiredPrst.Id);
                    var validation = vm.Value.Validate(preset, driveModule, model);
                    if (!string.IsNullOrWhiteSpace(validation))
                    {
                        lock (warningsLock)
                        {
                            warnings.Add(validation);
                        }
                    }
                    // The check covers every warning so far, including ones from earlier presets
                    // or devices. After the first warning, only forced runs keep writing.
                    if (!warnings.Any() || proceedWithSoftWarnings)
                    {
                        var data = add.Value.Build(device.DeviceInfo, () => preset, true);
                        presetName.SetPresetData(data);
                        presetName.SetComponentNameIndexes(preset.OutputChannels.Select(i => i.ComponentNameIndex));
                        // The handler removes itself after the first change, so each written slot
                        // adds exactly one progress tick.
                        void progressClosure(object s, PropertyChangedEventArgs e)
                        {
                            progressCb();
                            presetName.PresetAppliedTrigger.PropertyChanged -= progressClosure;
                        }
                        presetName.PresetAppliedTrigger.PropertyChanged += progressClosure;
                        presetName.PresetName = requiredPrst.Name;
                        presetName.LockedFlag = requiredPrst.IsLocked;
                    }
                }
                // Unless forced, warnings also stop the placement of unassigned presets.
                if (warnings.Any() && proceedWithSoftWarnings is false)
                    return;

                unassignedSlots.ForEach(unassignedSlot =>
                {
                    // The earlier count check ensures there are enough free slots. Each unassigned
                    // preset takes the first remaining one, and that slot is then removed from the
                    // list.
                    var freeSlot = unoccupiedSlots.First();
                    unoccupiedSlots.Remove(freeSlot);
                    var unassignedPreset = providerFactory.FetchById(unassignedSlot.Id);
                    freeSlot.SetPresetData(add.Value.Build(device.DeviceInfo, () => unassignedPreset, true));
                    freeSlot.SetComponentNameIndexes(unassignedPreset.OutputChannels.Select(i => i.ComponentNameIndex));
                    freeSlot.PresetName = unassignedSlot.Name;
                    freeSlot.LockedFlag = unassignedSlot.IsLocked;
                });
            }
        }

        private void ShowForDevice(IDevice device)
        {
            RepositoryToDeviceDirection = false;
            if (device is not null)
            {
                // An existing multi-device selection that holds the device is kept. Otherwise the
                // device alone is used, so a device shown earlier is not copied in its place.
                if (Devices is null || Devices.Contains(device) is false)
                {
                    MultipleDevicesSelected(new List<IDevice> { device });
                }
                UpdateRepositoryFolder();
                IsVisible = true;
            }
            else
            {
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

        private void Cancel()
        {
            IsVisible = false;
            _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            // Only warnings are cleared here. Errors stay until the next Ok or the next time the
            // dialog is shown.
            lock (_warningsLock)
            {
                Warnings.Clear();
            }
        }

        /// <summary>
        /// When saving from a device with a device folder selected, the target becomes that
        /// folder's parent, so the new device folder is added next to it rather than inside it. In
        /// the other direction, the selected folder is used as the source.
        /// </summary>
        private void UpdateRepositoryFolder()
        {
            if (_selectedFolder is not null && _selectedFolder.IsDeviceFolder && !RepositoryToDeviceDirection)
            {
                _respositoryTargetFolder = _selectedFolder.Parent;
            }
            else
            {
                _respositoryTargetFolder = _selectedFolder;
            }
            // A null target leaves the name null, and Ok then reports that no target folder is
            // selected.
            RepositoryName = _respositoryTargetFolder?.Name;
        }

        private void FolderSelected(Folder folder)
        {
            _selectedFolder = folder;
            if (folder is not null)
            {
                UpdateRepositoryFolder();
            }
            else
            {
                // Clearing the selection reports a commit that did not happen. _selectedFolder
                // stays null, but the old target folder is not cleared.
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Detaches from the copy provider and from the events that have named handlers, and
        /// disposes the owned objects. The _isDisposed flag makes repeated calls do nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _deviceTitles.ToList().ForEach(i => i.DisposeOf());
                    _deviceTitles.Clear();
                    // The handlers are removed before the provider is disposed, so no completion
                    // event arrives during teardown.
                    _copyDeviceProvider.Value.CompleteDevice -= CopyComplete;
                    _copyDeviceProvider.Value.Progress -= Progress;
                    _copyDeviceProvider.DisposeOf();
                    _eventAggregator.GetEvent<FolderSelectedEvent>().Unsubscribe(FolderSelected);
                    _eventAggregator.GetEvent<LibrarySelectedEvent>().Unsubscribe(LibrarySelected);
                    _eventAggregator.GetEvent<MultiplePresetDevicesSelectedEvent>().Unsubscribe(MultipleDevicesSelected);
                    _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Unsubscribe(ShowForDevice);
                    _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Unsubscribe(ShowForRespository);
                    _cancellationTokenSource?.DisposeOf();
                }
                _isDisposed = true;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
