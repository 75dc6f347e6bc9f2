/*
 * Drives a dialog that copies presets between the memory of connected devices and a folder of the
 * preset library, in either direction. Event aggregator subscriptions record the selected folder
 * and device list and show or hide the dialog. The OK commands check the target folder, reset the
 * per-run bookkeeping and start RunCancellable on a background task. In the repository-to-device
 * direction, each device's slots are written in turn and the run then ends. In the other
 * direction, devices are queued and handed one by one to a copy provider, and its CompleteDevice
 * events drain the in-progress map until the parameterless CopyComplete closes the run. Warnings
 * and Errors are filled from background threads, so every change to them takes their lock objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.DevicePresets;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Providers;
using Prism.Events;
using Prism.Mvvm;
using Prism.Commands;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// A single shared instance serves every show event, so the selected folder, and a device
    /// list that holds the shown device, carry over between shows.
    /// </summary>
    [Export(typeof(RepositoryDeviceMemoryApplyViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryDeviceMemoryApplyViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Turned off by the module-preset show events, by Cancel, and by a run that ends with no
        /// warnings or errors.
        /// </summary>
        private bool _isVisible = false;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        /// <summary>
        /// Set only through the Devices property, which MultipleDevicesSelected assigns.
        /// </summary>
        private List<IDevice> _devices;
        /// <summary>
        /// Last folder received through FolderSelected or LibrarySelected. It may be a device
        /// folder, which changes the target folder and whether that folder is reused.
        /// </summary>
        private Folder _selectedFolder;
        /// <summary>
        /// Derived from _selectedFolder in UpdateRepositoryFolder. Ok refuses to start while it is
        /// null.
        /// </summary>
        private Folder _respositoryTargetFolder;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICollectionView _devicesView;
        private readonly ObservableCollection<DeviceTitleViewModel> _deviceTitles = new ObservableCollection<DeviceTitleViewModel>();
        private readonly ICommand _cancelCommand;
        private readonly ICommand _okCommand;
        private readonly ICommand _forceOkCommand;
        private readonly ICommand _cancelInProgressCommand;
	    // This variable tracks CopyDevice Preset Providers. 
        private ExportLifetimeContext<CopyDevicePreset2FolderLevelProvider> _copyDeviceProvider;
        private string _folderName;
        private readonly ExportFactory<IPresetBuilder> _presetBuilderExportFactory;
        private readonly ExportFactory<DriveModuleModelConfigurator> _configurator;
        /// <summary>
        /// True for library-to-device memory and false for device memory to library. The icons, the
        /// prompt and the choice of target folder all depend on it.
        /// </summary>
        private bool _repositoryToDeviceDirection;
        private bool _isLoading;
        /// <summary>
        /// Percentage shown to the user, from 0 to 100, computed in Progress.
        /// </summary>
        private int _progressValue;
        /// <summary>
        /// Expected number of progress ticks for the whole run, which is 50 per device.
        /// _copyProgress counts the ticks received so far.
        /// </summary>
        private int _copyCount;
        private int _copyProgress;
        /// <summary>
        /// Maps each device handed to the copy provider to its destination folder until
        /// CompleteDevice reports it. Guarded by its own lock, and _devicesToCopy is locked inside
        /// it, always in that order.
        /// </summary>
        private readonly Dictionary<IDevice, Folder> _copiesInProgress = new Dictionary<IDevice,Folder>();
        /// <summary>
        /// New device folders whose copy reported exceptions. The end of the run removes them from
        /// the target folder.
        /// </summary>
        private readonly Dictionary<IDevice, Folder> _failedCopies = new Dictionary<IDevice, Folder>();
        /// <summary>
        /// Devices still waiting to be handed to the copy provider in the device-to-library
        /// direction.
        /// </summary>
        private readonly HashSet<IDevice> _devicesToCopy = new HashSet<IDevice>();
        /// <summary>
        /// Existing device folders whose presets were replaced in place. _reusedFolderOriginals
        /// keeps their earlier presets so RestoreReusedFolder can put them back.
        /// </summary>
        private readonly HashSet<Folder> _reusedFolders = new HashSet<Folder>();
        private readonly Dictionary<Folder, List<DriveModulePresetInfo>> _reusedFolderOriginals = new Dictionary<Folder, List<DriveModulePresetInfo>>();
        /// <summary>
        /// Created per run with a timeout. It is cancelled by the timeout or by
        /// CancelInProgressCommand, and disposed when the run ends.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isDisposed;
        /// <summary>
        /// Bound to the view and also changed from the background task, so every change here takes
        /// _warningsLock, and Errors takes _errorsLock.
        /// </summary>
        public ObservableCollection<string> Warnings { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Errors { get; } = new ObservableCollection<string>();
        private readonly object _warningsLock = new object();
        private readonly object _errorsLock = new object();

        /// <summary>
        /// FolderSelected and LibrarySelected are delivered on the UI thread, while the other
        /// subscriptions run on the publisher's thread. The two module-preset show events only hide
        /// this dialog. A single copy provider is created here and used for every run until
        /// Dispose.
        /// </summary>
        [ImportingConstructor]
        internal RepositoryDeviceMemoryApplyViewModel(
            IEventAggregator eventAggregator,
            ExportFactory<CopyDevicePreset2FolderLevelProvider> copyDeviceFactory,
            ExportFactory<IPresetBuilder> presetBuilderExportFactory,
            ExportFactory<DriveModuleModelConfigurator> configurator)
        {
            _presetBuilderExportFactory = presetBuilderExportFactory;
            _configurator = configurator;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<FolderSelectedEvent>().Subscribe(FolderSelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibrarySelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MultiplePresetDevicesSelectedEvent>().Subscribe(MultipleDevicesSelected);
            _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Subscribe(ShowForDevice);
            _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Subscribe(_ => IsVisible = false);
            _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Subscribe(ShowForRespository);
            _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Subscribe(_ => IsVisible = false);
            _cancelCommand = new DelegateCommand(Cancel);
            _okCommand = new DelegateCommand(() => Ok(false));
            _forceOkCommand = new DelegateCommand(() => Ok(true));
            _cancelInProgressCommand = new DelegateCommand(CancelInProgress);
            _copyDeviceProvider = copyDeviceFactory.CreateExport();
            // CompleteDevice reports each device's result in the device-to-library direction.
            // Progress ticks come from the provider in that direction and from the progress
            // callback in the other.
            _copyDeviceProvider.Value.CompleteDevice += CopyComplete;
            _copyDeviceProvider.Value.Progress += Progress;
            _devicesView = CollectionViewSource.GetDefaultView(_deviceTitles);
            // Lets WPF bindings take the same lock when these collections change off the UI
            // thread, which is why the code locks them even for Clear.
            BindingOperations.EnableCollectionSynchronization(Warnings, _warningsLock);
            BindingOperations.EnableCollectionSynchronization(Errors, _errorsLock);
        }

        /// <summary>
        /// Only signals the token. The copy loop checks it before each device, the provider
        /// receives it, and the OperationCanceledException branch in RunCancellable does the
        /// cleanup.
        /// </summary>
        private void CancelInProgress()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Each tick adds one and rescales to a percentage truncated to an integer. For example,
        /// with 2 devices _copyCount is 100, and after 37 ticks ProgressValue is 37.
        /// </summary>
        private void Progress(object sender, int e)
        {
            ++_copyProgress;
            ProgressValue = (int) (100.0 * _copyProgress / _copyCount);
        }

        /// <summary>
        /// A library selection is treated as selecting its Subject folder.
        /// </summary>
        private void LibrarySelected(LibraryViewModel model)
        {
            FolderSelected(model.Subject);
        }

        /// <summary>
        /// Replaces the device list and rebuilds the title view models shown in DevicesView and
        /// used by PromptText. The old title view models are disposed before they are dropped.
        /// </summary>
        private void MultipleDevicesSelected(List<IDevice> list)
        {
            Devices = list;
            _deviceTitles.ToList().ForEach(i=>i.DisposeOf());
            _deviceTitles.Clear();
            foreach (var device in list)
            {
                _deviceTitles.Add(new DeviceTitleViewModel(device));
            }
        }

        /// <summary>
        /// True from Ok until the parameterless CopyComplete runs.
        /// </summary>
        public bool IsLoading {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public int ProgressValue {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        /// <summary>
        /// PromptText embeds the folder name, so it is raised too.
        /// </summary>
        public string RepositoryName {
            get => _folderName;
            set
            {
                SetProperty(ref _folderName, value);
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        /// <summary>
        /// Not an equality-checked setter: every assignment raises PromptText.
        /// </summary>
        public List<IDevice> Devices {
            get => _devices;
            set {
                _devices = value;
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        public string ArrowKindIcon => RepositoryToDeviceDirection ? "ArrowRight" : "ArrowLeft";
        public string FolderKindIcon => RepositoryToDeviceDirection ? "FolderTableOutline" : "FolderOutline";
        /// <summary>
        /// Device names come from _deviceTitles, not from Devices, so the text follows the last
        /// rebuild of the titles.
        /// </summary>
        public string PromptText => RepositoryToDeviceDirection ? 
            $"This will overwrite the device memory of [{string.Join(", ", _deviceTitles.Select(d=>d.DeviceName))}]. Are you sure you want to do this?" :
            $"Save device memory of [{string.Join(", ", _deviceTitles.Select(d=>d.DeviceName))}] into preset library under folder [{RepositoryName}]";

        /// <summary>
        /// The icons and prompt text are computed from this flag, so each of them is raised after
        /// it changes.
        /// </summary>
        public bool RepositoryToDeviceDirection {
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
        /// A plain OK passes force as false. ForceOkCommand passes true, which makes soft warnings
        /// not block writing in the repository-to-device direction.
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

            // Nothing else is reset when there is no target, so the dialog stays open showing only
            // this error.
            if (_respositoryTargetFolder is null)
            {
                lock (_errorsLock)
                {
                    Errors.Add("No target folder is selected.");
                }
                return;
            }

            IsLoading = true;
            ProgressValue = 0;
            // Progress is measured against 50 ticks per device.
            _copyCount = Devices.Count * 50;
            _cancellationTokenSource?.DisposeOf();
            // The timeout is twice a 5 second base plus 100 ms per expected tick. For example, 1
            // device gives _copyCount 50 and (5000 + 5000) * 2 = 20000 ms, and 2 devices give
            // (5000 + 10000) * 2 = 30000 ms.
            _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(((5*1000) + (_copyCount * 100)) * 2));
            _copyProgress = 0;
            // The per-run bookkeeping starts empty, so results from an earlier run cannot remove
            // or restore folders in this one.
            _failedCopies.Clear();
            _copiesInProgress.Clear();
            _devicesToCopy.Clear();
            _reusedFolders.Clear();
            _reusedFolderOriginals.Clear();
            // The task is not awaited, so Ok returns at once. RunCancellable catches its own
            // exceptions and always ends by calling CopyComplete.
            RunCancellable(force).ConfigureAwait(false);
        }

        /// <summary>
        /// The work runs through Task.Factory.StartNew with the run's token. A token already
        /// cancelled before the work starts, or a ThrowIfCancellationRequested inside it, surfaces
        /// at the await as OperationCanceledException. Any other exception becomes an error
        /// message. Both failure paths restore reused folders still in progress before closing the
        /// run.
        /// </summary>
        private async Task RunCancellable(bool force)
        {
            try
            {
                Task longRunningTask = Task.Factory.StartNew(() =>
                    {
                        // Library-to-device runs write each device synchronously and close the run
                        // directly, because the copy provider takes no part in them.
                        if (RepositoryToDeviceDirection)
                        {
                            foreach (var device in Devices)
                            {
                                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                                StoreRespositoryMemoryFolderOnDevice(_respositoryTargetFolder, device, _presetBuilderExportFactory, _configurator, Warnings, Errors, _warningsLock, _errorsLock, () => Progress(this, 0), force);
                            }
                            CopyComplete();
                        }
                        else
			            {
                            // The queue is filled under its lock because CopyComplete reads it
                            // from the provider's events.
                            lock (_devicesToCopy)
                            {
                                Devices.ToList().ForEach(i=>_devicesToCopy.Add(i));
                            }

                            // Replacing a folder in place happens only when exactly one device is
                            // copied and the selected folder is itself a device folder.
                            // UpdateRepositoryFolder has then made its parent the target.
                            // Otherwise every device gets a new folder.
                            bool reuseSelectedFolder =
                                _selectedFolder is not null &&
                                _selectedFolder.IsDeviceFolder &&
                                _devicesToCopy.Count == 1;

                            // Folder edits for the whole loop are grouped in one batch on the
                            // library root, and the batch is ended in finally even when
                            // cancellation or an exception leaves the loop.
                            var targetRoot = _respositoryTargetFolder?.Root;
                            targetRoot?.BeginBatch();
                            try
                            {
                                // Each pass removes exactly one device from the queue, so the loop
                                // ends once every device is registered.
                                while (_devicesToCopy.Any())
                                {
                                    IDevice device = null;
                                    lock (_devicesToCopy)
                                    {
                                        // The device leaves the queue once it is registered below,
                                        // before Apply is called. This way the completion handler
                                        // only sees an empty queue once the last device has been
                                        // handed to the provider.
                                        device = _devicesToCopy.First();
                                    }

                                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                                    // Snapshots the device's slots as drag-and-drop presets with
                                    // name, lock flag, slot number, data and component name
                                    // indices, which is what the provider's Apply receives.
                                    var presets = device.Layout.Presets
                                        .Select(d => new DevicePresetName(d))
                                        .Select(d => new DeviceDragDropPreset
                                        {
                                            Name = d.PresetName,
                                            LockedFlag = d.LockedFlag,
                                            SlotNumber = d.SlotNumber,
                                            PresetData = d.GetPresetData(),
                                            PresetComponentNameIndices = d.PresetComponentNameIndices
                                        })
                                        .ToList();
                                    Folder destination;
                                    // The folder's current presets are saved before they are
                                    // removed, so a failed or cancelled copy can put them back.
                                    if (reuseSelectedFolder)
                                    {
                                        destination = _selectedFolder;
                                        var existing = destination.SubItems.OfType<DriveModulePresetInfo>().ToList();
                                        _reusedFolders.Add(destination);
                                        _reusedFolderOriginals[destination] = existing;
                                        foreach (var preset in existing)
                                        {
                                            destination.Remove(preset);
                                        }
                                    }
                                    else
                                    {
                                        // The new folder is named after the device and flagged as
                                        // a device folder, so selecting it later for a single
                                        // device reuses it.
                                        destination = _respositoryTargetFolder.AddFolder(device.Layout.DeviceName.Value, true);
                                        destination.IsDeviceFolder = true;
                                    }

                                    // Registration and removal from the queue happen together
                                    // under both locks, in the same order CopyComplete takes them,
                                    // so a completion never sees the device in neither collection.
                                    lock (_copiesInProgress)
                                    {
                                        _copiesInProgress[device] = destination;
                                        lock (_devicesToCopy)
                                        {
                                            _devicesToCopy.Remove(device);
                                        }
                                    }

                                    // The outcome arrives through the CompleteDevice event. The
                                    // loop moves to the next device without waiting for this one
                                    // to finish.
                                    _copyDeviceProvider.Value.Apply(presets, device, destination, _cancellationTokenSource.Token);
                                }
                            }
                            finally
                            {
                                targetRoot?.EndBatch();
                            }
			            }
                    }, 
                    _cancellationTokenSource.Token
                );

                await longRunningTask;
            }
            catch (OperationCanceledException)
            {
                lock (_warningsLock)
                {
                    Warnings.Add("Copy canceled before completion.");
                }
                List<Folder> unfinishedReused;
                lock (_copiesInProgress)
                {
                    // Only reused folders still in progress are restored. Finished ones were
                    // already handled in CopyComplete, and new folders are left in place.
                    unfinishedReused = _copiesInProgress.Values.Where(_reusedFolders.Contains).ToList();
                }
                unfinishedReused.ForEach(RestoreReusedFolder);
                CopyComplete();
            }
            catch (Exception ex)
            {
                lock (_errorsLock)
                {
                    Errors.Add(ex.Message);
                }
                List<Folder> unfinishedReused;
                lock (_copiesInProgress)
                {
                    unfinishedReused = _copiesInProgress.Values.Where(_reusedFolders.Contains).ToList();
                }
                unfinishedReused.ForEach(RestoreReusedFolder);
                CopyComplete();
            }

        }

        /// <summary>
        /// Handles one device's result from the provider. Devices not registered in
        /// _copiesInProgress, such as results arriving after the run's bookkeeping was cleared, are
        /// ignored. On failure, a reused folder gets its original presets back, while a new folder
        /// is recorded for removal at the end of the run. A successful new folder is announced to
        /// the target folder.
        /// </summary>
        private void CopyComplete(object sender, CopyDevicePreset2FolderResult e)
        {
            var device = e.Device;
            bool moreCopies = false;
            Folder folder;
            lock (_copiesInProgress)
            {
                if(!_copiesInProgress.TryGetValue(device, out folder))
                {
                    return;
                }
                _copiesInProgress.Remove(device);
                lock (_devicesToCopy)
                {
                    // Read under both locks, so the answer reflects a consistent state of the
                    // in-progress map and the queue.
                    moreCopies = _copiesInProgress.Any() || _devicesToCopy.Any();
                }
            }

            var isReusedFolder = _reusedFolders.Contains(folder);
            if (e.Exceptions.Any())
            {
                lock (_errorsLock)
                {
                    Errors.AddRange(e.Exceptions.Select(i=>i.Message));
                }
                if (isReusedFolder)
                {
                    RestoreReusedFolder(folder);
                }
                else
                {
                    lock (_failedCopies)
                    {
                        _failedCopies[device] = folder;
                    }
                }
            }
            else if (!isReusedFolder)
            {
                _respositoryTargetFolder.NotifyFolderAdded(folder);
            }

            // The queue is checked again outside the locks. The run closes only when no device is
            // in flight and none is waiting.
            if (!moreCopies && !_devicesToCopy.Any())
            {
                CopyComplete();
            }
        }


        /// <summary>
        /// Does nothing for a folder with no saved originals. Otherwise it empties the folder and
        /// re-adds each saved preset by name, output count, id and slot. A failure is published as
        /// an InsertExceptionEvent instead of being thrown, and the batch is always ended.
        /// </summary>
        private void RestoreReusedFolder(Folder folder)
        {
            if (!_reusedFolderOriginals.TryGetValue(folder, out var originals))
            {
                return;
            }

            var targetRoot = folder.Root;
            targetRoot?.BeginBatch();
            try
            {
                var existing = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();
                foreach (var preset in existing)
                {
                    folder.Remove(preset);
                }

                foreach (var preset in originals)
                {
                    folder.AddPreset(preset.Name, preset.OutputCount, preset.Id, preset.SlotNumber);
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = ex,
                    Details = "RepositoryDeviceMemoryApplyViewModel restoring overwritten device folder after failed save",
                    Title = ex.Message,
                });
            }
            finally
            {
                targetRoot?.EndBatch();
            }
        }


        /// <summary>
        /// Ends a run in either direction. It clears the busy state, disposes the token, and
        /// removes new folders whose copy failed. It republishes each reused folder as selected so
        /// that listeners see its new content. The dialog closes and reports a commit only when
        /// there are no warnings or errors; otherwise it stays open so they can be read, or the run
        /// retried with ForceOk.
        /// </summary>
        private void CopyComplete()
        {
            IsLoading = false;
            ProgressValue = 0;
            _cancellationTokenSource?.DisposeOf();
            _cancellationTokenSource = null;

            lock (_failedCopies)
            {
                foreach (var folder in _failedCopies.Values)
                    _respositoryTargetFolder.Remove(folder);
            }

            foreach (var folder in _reusedFolders)
            {
                _eventAggregator.GetEvent<FolderSelectedEvent>().Publish(folder);
            }

            if (!Warnings.Any() && !Errors.Any())
            {
                IsVisible = false;
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(true);
            }
        }


        /// <summary>
        /// Writes the presets of a library folder into one device's slots, in memory through the
        /// DevicePresetName objects. SlotNumber 0 means the preset has no slot, and 1 or more names
        /// an exact slot. Hard conflicts go to errors and stop the write. Locked slots and
        /// validation messages go to warnings, which stop the data writes unless
        /// proceedWithSoftWarnings is set.
        /// </summary>
        private static void StoreRespositoryMemoryFolderOnDevice(
            Folder repositorySourceFolder, 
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
            // Obtain User Presets  
            var primaryRepository = ((IUserDriveModulePresetLibraryProvider)repositorySourceFolder.Root.Provider);
            // A folder with no presets writes nothing and reports nothing.
            var memoryPresetInfos = repositorySourceFolder.SubItems.OfType<DriveModulePresetInfo>().ToList();
            if (!memoryPresetInfos.Any()) return;

            var devicePresets = device.Layout.Presets;
            var memoryPresets = new ObservableCollection<DevicePresetName>();
            foreach (var dp in devicePresets)
            {
                memoryPresets.Add(new DevicePresetName(dp));
            }
            
            var rest = memoryPresets.ToList();
            var groupByPresetFilterNonNull = memoryPresetInfos.Where(i => i.SlotNumber >= 1);
            var presetsWithNonNullSlots = groupByPresetFilterNonNull.ToList();
            // At most 8 duplicated slot numbers are collected, and 7 are printed. For example, 9
            // duplicated slots give 8 groups, so 7 numbers are shown followed by ", ...". Exactly
            // 7 duplicated slots show all 7 with no suffix.
            var duplicateSlotNumbers = presetsWithNonNullSlots.GroupBy(i => i.SlotNumber).Where(i => i.Count() > 1).Take(8).ToList();
            if (duplicateSlotNumbers.Any())
            {
                var suffix = duplicateSlotNumbers.Count() > 7 ? ", ..." : string.Empty;
                lock (errorsLock)
                {
                    errors.Add(
                        $"Duplicate Slot numbers  [{string.Join(", ", duplicateSlotNumbers.Select(i => i.Key).Take(7))}{suffix}] not allowed");
                }
            }

            var presetsWithNullSlots = memoryPresetInfos.Where(i => i.SlotNumber == 0).ToList();
            // A slot is free for slotless presets only if the device reports it empty and no
            // preset in the folder claims its number.
            var unoccupiedSlots = rest.Where(i => i.IsEmpty && !presetsWithNonNullSlots.Any(p => p.SlotNumber == i.SlotNumber)).ToList();
            // For example, 3 slotless presets and 2 free slots add this error.
            if (presetsWithNullSlots.Count() > unoccupiedSlots.Count())
            {
                lock (errorsLock)
                {
                    errors.Add("There are too few empty slots to place preset with no slot numbers");
                }
            }

            // This checks the whole shared Errors collection, so an error recorded for an earlier
            // device in the same run also stops this one.
            if (errors.Any()) return;
            var lockedSlots = rest.Where(i => i.LockedFlag).ToList();
            var lockedSlotIndices = lockedSlots.Select(i=>i.SlotNumber).ToList();
            var occupiedLockedSlots = presetsWithNonNullSlots.Select(i => i.SlotNumber).Intersect(lockedSlotIndices).ToList();
            // Presets aimed at locked slots are dropped from the writes below whether or not the
            // warning is shown. When proceedWithSoftWarnings is set, they are skipped silently.
            if (occupiedLockedSlots.Any())
            {
                var suffix = occupiedLockedSlots.Count() > 7 ? ", ..." : string.Empty;
                var warning = $"Slot(s) [{string.Join(", ", occupiedLockedSlots.Take(7))}{suffix}] are read only and will not be updated";
                if (!proceedWithSoftWarnings)
                {
                    lock (warningsLock)
                    {
                        warnings.Add(warning);
                    }
                }
            }
            // Pairs each slotted preset with the device slot of the same number. Presets whose
            // number has no matching device slot drop out without a message.
            var keyValuePairs = presetsWithNonNullSlots
                .Join(memoryPresets, r => r.SlotNumber, p => p.SlotNumber, (r, p) => new { r, p })
                .Where(d => !occupiedLockedSlots.Contains(d.r.SlotNumber))
                .Select(d=>new{Required= d.r,PresetName= d.p}).ToList();
            var configurationSupportedModelTypes = (SupportedModelTypes)device.DeviceInfo.ModelNo;
            // First throws if the device has no input channels. The run then ends through the
            // general catch in RunCancellable with that message.
            var firstInput = device.Layout.InputChannels.First();
            var driveModule = new DriveModule(device, firstInput);
            // The output DSP routed to the first input channel, if any, joins the drive module
            // used for validation.
            var inputTone =
                device.Layout.OutputDsps.FirstOrDefault(i =>
                    i.Route.Value == firstInput.ChannelNo);
            if (inputTone != null)
            {
                driveModule.Add(inputTone);
            }
            // Both export contexts are created once per device and disposed after all of its slots
            // are processed.
            using (var driverModuleContext = configurator.CreateExport())
            {
                using (var presetBuilder = presetBuilderExportFactory.CreateExport())
                {
                    foreach (var item in keyValuePairs)
                    {
                        var required = item.Required;
                        if (required.OutputCount > 4)
                        {
                            lock (warningsLock)
                            {
                                warnings.Add(
                                    $"Preset {required.Name} has more than 4 outputs. Presets with more than 4 outputs are not supported in device memory.");
                            }
                            continue;
                        }

                        var presetName = item.PresetName;
                        // The full preset is loaded from the library provider by id, because the
                        // folder entry holds only its summary.
                        var preset = primaryRepository.FetchById(required.Id);

                        //LIVE635037 - [Device Memory][Auditor-010] Module Preset creator doesn't check the driver FW for assignable preset
                        var warningText = driverModuleContext.Value.Validate(preset, driveModule, configurationSupportedModelTypes);
                        if(!string.IsNullOrWhiteSpace(warningText))
                        {
                            lock (warningsLock)
                            {
                                warnings.Add(warningText);
                            }
                        }

                        // Any warning in the shared collection, from this slot, an earlier slot or
                        // an earlier device, skips the write unless forced. The loop goes on so
                        // that validation warnings for the remaining slots are still collected.
                        if (warnings.Any() && !proceedWithSoftWarnings) continue;
                        var data = presetBuilder.Value.Build(device.DeviceInfo, () => preset, true);
                        presetName.SetPresetData(data);
                        presetName.SetComponentNameIndexes(preset.OutputChannels.Select(i=>i.ComponentNameIndex));
                        // A one-shot handler reports progress the first time the slot's applied
                        // trigger changes, then unsubscribes itself. It is declared first so the
                        // lambda can refer to itself.
                        PropertyChangedEventHandler progressClosure = null;
                        progressClosure = (s,e) =>
                        {
                            progressCb.Invoke();
                            presetName.PresetAppliedTrigger.PropertyChanged -= progressClosure;
                        };
                        presetName.PresetAppliedTrigger.PropertyChanged += progressClosure;
                        presetName.PresetName = required.Name;
                        presetName.SetModuleType(required.OutputCount);
                    }
                    
                    // Slotless presets are placed only when no warning blocks the run, or when it
                    // is forced.
                    if (warnings.Any() && !proceedWithSoftWarnings) return;
                    presetsWithNullSlots.ForEach(unassignedSlot =>
                        {
                            // Slotless presets fill the empty slots in device order. The check
                            // above guarantees there are enough slots, and these slots get the
                            // preset's name and data.
                            var presetName = unoccupiedSlots.First();
                            // Removing the slot from the list keeps two slotless presets from
                            // landing in the same slot.
                            unoccupiedSlots.Remove(presetName);
                            var unassignedPreset = primaryRepository.FetchById(unassignedSlot.Id);
                            presetName.SetPresetData(presetBuilder.Value.Build(device.DeviceInfo, () => unassignedPreset, true));
                            presetName.SetComponentNameIndexes(unassignedPreset.OutputChannels.Select(i => i.ComponentNameIndex));
                            presetName.PresetName = unassignedSlot.Name;
                            presetName.SetModuleType(unassignedSlot.OutputCount);
                        }    
                    );
                }
            }
        }

        /// <summary>
        /// Opens the dialog for saving device memory into the library. A null device publishes a
        /// commit of false instead of showing the dialog.
        /// </summary>
        private void ShowForDevice(IDevice device)
        {
            RepositoryToDeviceDirection = false;

            if (device is not null)
            {
                // A multi-device selection that holds the device is kept. Otherwise the device
                // alone is used, so a device shown earlier is not copied in its place.
                if (Devices is null || !Devices.Contains(device))
                {
                    MultipleDevicesSelected(new List<IDevice>()
                    {
                        device
                    });
                }

                // Recomputed because the direction has just changed, which can switch the target
                // between a device folder and its parent.
                UpdateRepositoryFolder();
                IsVisible = true;
            }
            else
            {
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }


        /// <summary>
        /// Closes the dialog and reports that nothing was committed. Errors remain until the next
        /// Ok or show. A copy already running is not stopped here, since CancelInProgressCommand
        /// does that.
        /// </summary>
        private void Cancel()
        {
            IsVisible = false;
            _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            lock (_warningsLock)
            {
                Warnings.Clear();
            }
        }

        /// <summary>
        /// When saving device memory with a device folder selected, the target is its parent, so
        /// new device folders become siblings of it. In every other case the selected folder itself
        /// is the target. RepositoryName follows the target.
        /// </summary>
        private void UpdateRepositoryFolder()
        {
            if (_selectedFolder.IsDeviceFolder && !RepositoryToDeviceDirection)
            {
                _respositoryTargetFolder = _selectedFolder.Parent;
            }
            else
            {
                _respositoryTargetFolder = _selectedFolder;
            }

            RepositoryName = _respositoryTargetFolder?.Name;
        }

        /// <summary>
        /// A null folder clears the selection and reports that nothing was committed, leaving the
        /// previous target folder as it was.
        /// </summary>
        private void FolderSelected(Folder folder)
        {
            _selectedFolder = folder;
            if (folder is not null)
            {
                UpdateRepositoryFolder();
            }
            else
            {
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }


        /// <summary>
        /// Runs its cleanup only once. The provider's handlers are detached before its export
        /// context is disposed, so a late event cannot reach this instance.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _deviceTitles.ToList().ForEach(i=>i.DisposeOf());
                    _deviceTitles.Clear();
                    _copyDeviceProvider.Value.CompleteDevice -= CopyComplete;
                    _copyDeviceProvider.Value.Progress -= Progress;
                    _copyDeviceProvider.Dispose();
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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Opens the dialog for writing a library folder into device memory. The direction is set
        /// before FolderSelected, so UpdateRepositoryFolder uses the folder itself as the source
        /// even when it is a device folder. Messages from an earlier run are cleared.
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
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Publish(false);
            }
        }

    }
}
