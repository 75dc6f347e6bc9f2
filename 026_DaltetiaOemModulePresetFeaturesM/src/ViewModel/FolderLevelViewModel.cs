/*
 * Shows the contents of one preset-library folder as view models, with subfolders first and
 * presets after, and keeps that list in step with the folder's add, remove, reorder and property
 * events. Selection in the list is turned into FolderSelectedEvent and PresetSelectedEvent
 * publications. Init must be called after construction to attach the Folder; it hooks the events
 * that Dispose later unhooks. As a drag-drop target, DragOver picks a policy by exact source and
 * destination type and starts a one-second timer to open a hovered non-device folder. Drop hands
 * the payload to an agent matched by source, destination and effect, and IsBusy stays true until
 * that agent reports Complete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using GongSolutions.Wpf.DragDrop;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Providers;
using Daltetia.Security;

// ReSharper disable once CheckNamespace
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// NonShared means each import gets its own instance, so every folder level has separate state;
    /// the debugger shows the folder name.
    /// </summary>
    [Export(typeof(FolderLevelViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("Folder Level: {Name,nq}")]
    internal sealed class FolderLevelViewModel : LevelItemViewModelBase, IDisposable, IDropTarget
    {
        /// <summary>
        /// Searched in DragOver for the first entry whose metadata source and destination types
        /// both equal the dragged and target types exactly.
        /// </summary>
        private readonly IEnumerable<ExportFactory<IDragOverPolicyProvider, IDragOverPolicyMetadata>>
            _dragOverPolicies;
        /// <summary>
        /// Searched in Drop like the policies, but the metadata action must also equal the drop
        /// effect.
        /// </summary>
        private readonly IEnumerable<ExportFactory<IDropPayloadAgentProvider, IDropPayloadAgentMetadata>>
            _dropPayloadAgents;

        /// <summary>
        /// These three and _presetLibConnection are the same root provider object, cast in Init to
        /// each interface; they stay null until Init runs.
        /// </summary>
        private IMasterDriveModulePresetLibraryProvider _presetLibProvider;
        private IDriveModulePresetLibraryAuthorisationProvider _authorizationProvider;
        private IProvisionalPresetRepositoryProvider _provisionalPresetProvider;

        private readonly IEventAggregator _eventAggregator;
        private readonly FolderSelectedEvent _folderSelected;

        private readonly PresetSelectedEvent _presetSelected;

        private string _name;
        private bool _isEditingName;
        private bool _isEmpty;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;
        /// <summary>
        /// Holds the agent export created by the latest Drop until ApplyDropCompleteEvent disposes
        /// it.
        /// </summary>
        private ExportLifetimeContext<IDropPayloadAgentProvider> _payloadAgentLtc;

        private PresetInfoViewModel _selectedPreset;
        private bool _isBusy;
        private object _selectedItem;

        private IDriveModulePresetLibraryConnection _presetLibConnection;
        private bool _isDisposed;

        [ImportingConstructor]
        public FolderLevelViewModel(IEventAggregator eventAggregator,
            IDeviceModuleSelectionState deviceModuleSelectionState,
            PinnedDeviceMemoryState pinnedDeviceMemoryState,
            [ImportMany] IEnumerable<ExportFactory<IDragOverPolicyProvider, IDragOverPolicyMetadata>>
                dragOverPolicies,
            [ImportMany] IEnumerable<ExportFactory<IDropPayloadAgentProvider, IDropPayloadAgentMetadata>>
                dropPayloadAgents)
        {
            _dragOverPolicies = dragOverPolicies;
            _dropPayloadAgents = dropPayloadAgents;

            // Accepts either a preset or a folder view model; any other BindableBase is ignored.
            EditNameCommand = new DelegateCommand<BindableBase>(item =>
            {
                if (item is PresetInfoViewModel preset)
                {
                    preset.IsEditingName = true;
                }

                if (item is FolderViewModel folder)
                {
                    folder.IsEditingName = true;
                }
            });

            PresetPreviewMouseDownCommand = new DelegateCommand<PresetInfoViewModel>(PreviewMouseDown);
            FolderPreviewMouseDownCommand = new DelegateCommand<FolderViewModel>(PreviewMouseDown);
            // Publishes this level's own folder rather than a child. The lambda reads
            // _folderSelected only when it runs, so the assignment below is in time.
            MakeSelectedCommand = new DelegateCommand(() => { _folderSelected.Publish(Subject); });

            _folderSelected = eventAggregator.GetEvent<FolderSelectedEvent>();
            _presetSelected = eventAggregator.GetEvent<PresetSelectedEvent>();

            // Every published folder selection reaches this handler, including ones this instance
            // publishes itself; FolderSelected acts only when the folder is a direct child.
            _folderSelected.Subscribe(FolderSelected, ThreadOption.UIThread);

            // Changes of the current item in _items drive all selection publishing through
            // View_CurrentChanged.
            _items.CurrentChanged += View_CurrentChanged;
            _eventAggregator = eventAggregator;
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _pinnedDeviceMemoryState = pinnedDeviceMemoryState;

            // The static event keeps this instance referenced until Dispose unhooks the handler.
            CurrentUserSecuityPrincipal.StaticPropertyChanged += CurrentUserSecuityPrincipal_StaticPropertyChanged;
        }

        /// <summary>
        /// Rebuilds the list in the order given by e.Items, reusing existing view models matched by
        /// subject reference. Example: folders [A, B] and preset [p] with e.Items [p, B, A] become
        /// [p, B, A]. Entries in e.Items with no view model are skipped, and view models absent
        /// from e.Items are no longer listed.
        /// </summary>
        private void Subject_OrderChanged(object sender, OrderChangedEventArgs e)
        {
            lock (_itemsSource)
            {
                List<FolderViewModel> folders = _itemsSource.OfType<FolderViewModel>().ToList();
                List<PresetInfoViewModel> presets = _itemsSource.OfType<PresetInfoViewModel>().ToList();

                _itemsSource.Clear();

                foreach (var item in e.Items)
                {
                    if (item is Folder folder)
                    {
                        FolderViewModel folderViewModel = folders.FirstOrDefault(i => i.Subject == folder);

                        if (folderViewModel != null)
                        {
                            _itemsSource.Add(folderViewModel);
                        }
                    }
                    else if (item is DriveModulePresetInfo preset)
                    {
                        PresetInfoViewModel presetInfoViewModel =
                            presets.FirstOrDefault(i => i.Subject == preset);

                        if (presetInfoViewModel != null)
                        {
                            _itemsSource.Add(presetInfoViewModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a change of the current user, forgets the preset and moves _items to position -1, so
        /// no item is current; View_CurrentChanged then sees no item and publishes nothing.
        /// </summary>
        private void CurrentUserSecuityPrincipal_StaticPropertyChanged(object sender,
                PropertyChangedEventArgs e)
        {
            _selectedPreset = null;
            _items.MoveCurrentToPosition(-1);
        }

        public ICommand MakeSelectedCommand { get; }

        public bool IsDeviceFolder
        {
            get { return Subject.IsDeviceFolder; }
        }

        /// <summary>
        /// Chosen by PresetPreviewMouseDownCommand; the folder overload below serves
        /// FolderPreviewMouseDownCommand.
        /// </summary>
        private void PreviewMouseDown(PresetInfoViewModel preset)
        {
            SelectPreset(preset);
        }

        /// <summary>
        /// Publishes even when the same preset is chosen again. SelectedPreset raises no change
        /// notification here.
        /// </summary>
        private void SelectPreset(PresetInfoViewModel preset)
        {
            _selectedPreset = preset;

            _presetSelected.Publish(_selectedPreset);
        }

        private void PreviewMouseDown(FolderViewModel folder)
        {
            SelectFolder(folder);
        }

        /// <summary>
        /// Publishes the child folder's Subject, which FolderSelected in this and other levels
        /// receives.
        /// </summary>
        private void SelectFolder(FolderViewModel folder)
        {
            // Clear selection.
            _selectedPreset = null;

            _folderSelected.Publish(folder.Subject);
        }

        public ICommand EditNameCommand { get; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public DelegateCommand<PresetInfoViewModel> PresetPreviewMouseDownCommand { get; }
        public DelegateCommand<FolderViewModel> FolderPreviewMouseDownCommand { get; }

        public PresetInfoViewModel SelectedPreset
        {
            get { return _selectedPreset; }
        }

        public bool IsEditingName
        {
            get { return _isEditingName; }
            set { SetProperty(ref _isEditingName, value); }
        }

        /// <summary>
        /// Writes through to Subject only when the value differs. If Subject then reports its Name
        /// change, Subject_PropertyChanged stores the same value in _name again.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (!SetProperty(ref _name, value)) return;
                Subject.Name = value;
            }
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        /// <summary>
        /// Recomputed by ItemsSource_CollectionChanged after every change to _itemsSource.
        /// </summary>
        public bool IsEmpty
        {
            get { return _isEmpty; }
            private set { SetProperty(ref _isEmpty, value); }
        }

        /// <summary>
        /// Must run once before the other members are used; Dispose unhooks what it hooks.
        /// Root.Provider must implement all three provider interfaces or a cast throws
        /// InvalidCastException. _name is set directly, so Subject is not written back.
        /// </summary>
        internal void Init(Folder folder)
        {
            Subject = folder;

            _presetLibConnection = folder.Root.Provider;
            _presetLibConnection.Ready += LibraryReady;
            _presetLibConnection.NotReady += LibraryNotReady;

            IsEnabled = _presetLibConnection.IsReady;

            _presetLibProvider = (IMasterDriveModulePresetLibraryProvider)folder.Root.Provider;
            _authorizationProvider = (IDriveModulePresetLibraryAuthorisationProvider)folder.Root.Provider;
            _provisionalPresetProvider = (IProvisionalPresetRepositoryProvider)folder.Root.Provider;

            _name = folder.Name;

            // Evaluated lazily, so the folder view models are built inside the lock when AddRange
            // enumerates them. Folders go in before presets, an order Subject_FolderAdded and
            // Subject_PresetAdded keep.
            IEnumerable<FolderViewModel> folders =
                Subject.SubItems
                    .OfType<Folder>()
                    .Select(x => new FolderViewModel(x, _presetLibProvider, _deviceModuleSelectionState,
                        _pinnedDeviceMemoryState));

            lock (_itemsSource)
            {
                _itemsSource.AddRange(folders);

                IEnumerable<PresetInfoViewModel> presets =
                    Subject.SubItems
                        .OfType<DriveModulePresetInfo>()
                        .Select(p => new PresetInfoViewModel(p, _deviceModuleSelectionState, _pinnedDeviceMemoryState));

                _itemsSource.AddRange(presets);

                // Hooked only after the initial fill, so the call below sets IsEmpty once instead
                // of on each addition.
                _itemsSource.CollectionChanged += ItemsSource_CollectionChanged;
            }

            Subject.PropertyChanged += Subject_PropertyChanged;
            Subject.PresetAdded += Subject_PresetAdded;
            Subject.PresetRemoved += Subject_PresetRemoved;
            Subject.FolderAdded += Subject_FolderAdded;
            Subject.FolderRemoved += Subject_FolderRemoved;
            Subject.OrderChanged += Subject_OrderChanged;

            RaisePropertyChanged(nameof(IsDeviceFolder));

            // The handler ignores its arguments, so nulls are enough to compute IsEmpty for the
            // initial contents.
            ItemsSource_CollectionChanged(null, null);

            RaisePropertyChanged(nameof(Name));
        }

        /// <summary>
        /// Ready and NotReady may be raised off the UI thread, so IsEnabled is set through the GUI
        /// invoker.
        /// </summary>
        private async void LibraryNotReady(object sender, EventArgs e)
        {
            await SafeGuiOptimizedInvoker.InvokeAsync(() => IsEnabled = false);
        }

        private async void LibraryReady(object sender, EventArgs e)
        {
            await SafeGuiOptimizedInvoker.InvokeAsync(() => IsEnabled = true);
        }

        private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            lock (_itemsSource)
            {
                IsEmpty = !_itemsSource.Any();
            }
        }

        /// <summary>
        /// Disposes the removed view model. An unknown folder returns early, skipping the empty
        /// check; otherwise NotifyIfEmpty selects this level once it has no children left.
        /// </summary>
        private void Subject_FolderRemoved(object sender, FolderRemovedEventArgs e)
        {
            lock (_itemsSource)
            {
                FolderViewModel folderViewModel = _itemsSource.OfType<FolderViewModel>()
                    .FirstOrDefault(i => i.Subject == e.Folder);

                if (folderViewModel == null) return;

                _itemsSource.Remove(folderViewModel);
                folderViewModel.DisposeOf();
            }

            NotifyIfEmpty();
        }

        /// <summary>
        /// Inserts after the last folder so folders stay ahead of presets. Example: [F1, F2, P1]
        /// gives index 1, so insertion at 2 yields [F1, F2, Fnew, P1]; with no folders,
        /// IndexOf(null) gives -1 and the folder goes to position 0.
        /// </summary>
        private void Subject_FolderAdded(object sender, FolderAddedEventArgs e)
        {
            lock (_itemsSource)
            {
                int firstFolderIndex = _itemsSource.IndexOf(_itemsSource.LastOrDefault(x => x is FolderViewModel));

                _itemsSource.Insert(++firstFolderIndex,
                    new FolderViewModel(e.Folder, _presetLibProvider, _deviceModuleSelectionState,
                        _pinnedDeviceMemoryState));
            }
        }

        private void Subject_PresetRemoved(object sender, PresetRemovedEventArgs e)
        {
            lock (_itemsSource)
            {
                PresetInfoViewModel presetInfoViewModel = _itemsSource.OfType<PresetInfoViewModel>()
                    .FirstOrDefault(i => i.Subject == e.PresetInfo);

                if (presetInfoViewModel == null) return;

                _itemsSource.Remove(presetInfoViewModel);
                presetInfoViewModel.DisposeOf();
            }

            NotifyIfEmpty();
        }

        /// <summary>
        /// Inserts after the last preset. With no presets but some folders, the index becomes Count
        /// - 1 so the preset is appended: [F1, F2] gives 1, then insertion at 2. An empty list
        /// gives -1, so position 0.
        /// </summary>
        private void Subject_PresetAdded(object sender, PresetAddedEventArgs e)
        {
            lock (_itemsSource)
            {
                int firstPresetIndex = _itemsSource.IndexOf(_itemsSource.LastOrDefault(x => x is PresetInfoViewModel));

                if (_itemsSource.Any() && firstPresetIndex == -1)
                {
                    firstPresetIndex = _itemsSource.Count - 1;
                }

                _itemsSource.Insert(++firstPresetIndex,
                    new PresetInfoViewModel(e.PresetInfo, _deviceModuleSelectionState, _pinnedDeviceMemoryState));
            }
        }

        /// <summary>
        /// Name is copied into _name without the setter, so the change is not written back to
        /// Subject. The IsDeviceFolder notification goes through SafeInvoker.TryInvoke.
        /// </summary>
        private void Subject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                {
                    _name = Subject.Name;
                    RaisePropertyChanged(nameof(Name));
                    break;
                }
                case "IsDeviceFolder":
                {
                    SafeInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsDeviceFolder)), true);
                    break;
                }
            }
        }

        /// <summary>
        /// Only a direct child folder is matched; making it current lets the list follow a
        /// selection made elsewhere, such as by the hover timer.
        /// </summary>
        private void FolderSelected(Folder folder)
        {
            lock (_itemsSource)
            {
                FolderViewModel folderViewModel = _itemsSource.OfType<FolderViewModel>()
                    .FirstOrDefault(d => d.Subject == folder);

                if (folderViewModel != null)
                {
                    _items.MoveCurrentTo(folderViewModel);
                }
            }
        }

        /// <summary>
        /// A current preset is published. A current folder becomes the only selected folder and is
        /// published. A null or other current item does nothing.
        /// </summary>
        private void View_CurrentChanged(object sender, EventArgs e)
        {
            object newSelectedItem = _items.CurrentItem;

            if (newSelectedItem is PresetInfoViewModel preset)
            {
                SelectPreset(preset);
            }
            else
            {
                if (newSelectedItem is FolderViewModel folder)
                {
                    lock (_itemsSource)
                    {
                        _itemsSource.OfType<FolderViewModel>().ToList().ForEach(i => i.IsSelected = false);
                    }

                    folder.IsSelected = true;
                    SelectFolder(folder);
                }
            }
        }

        /// <summary>
        /// Written under lock(this) here, in OpenFolderAfterDelayAsync and in CancelDragOverTask;
        /// it describes at most one pending hover timer.
        /// </summary>
        private DragOverState CurrentDragOverState { get; set; }

        /// <summary>
        /// Effects starts at None and stays there unless a branch below sets it. Device preset data
        /// is always a Copy and bypasses authorisation, hover timers and policies.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = DragDropEffects.None;

            // The device preset object may arrive either as the drop data or as the data of the
            // drag source.
            if (dropInfo.Data is DevicePresetDropDataObject
                || dropInfo.DragInfo?.Data is DevicePresetDropDataObject)
            {
                dropInfo.Effects = DragDropEffects.Copy;

                CancelDragOverTask(CurrentDragOverState);
            }
            else
            {
                if (dropInfo.Data is DriveModuleDragDropPayload payload && _presetLibProvider != null)
                {
                    // A module the authorisation provider refuses leaves Effects at None and skips
                    // both the hover timer and the policy.
                    if (!_authorizationProvider.CanInsertOrUpdate(payload.Module, out string reason))
                    {
                        dropInfo.Effects = DragDropEffects.None;
                        return;
                    }
                }

                Type sourceType;
                // For wrapped preset data the policy is chosen by the wrapped item's type rather
                // than the wrapper's.
                if (dropInfo.Data is PresetDragDropDataObject dragDropDataObject)
                {
                    sourceType = dragDropDataObject.SourceItem.GetType();
                }
                else
                {
                    sourceType = dropInfo.Data.GetType();
                }

                // A null target means the drop lands on the list itself, so this level is the
                // destination.
                object targetItem = dropInfo.TargetItem ?? this;
                Type destinationType = targetItem.GetType();

                ExportFactory<IDragOverPolicyProvider, IDragOverPolicyMetadata> policyFactory = _dragOverPolicies
                    .FirstOrDefault(i =>
                        i.Metadata.SourceType == sourceType && i.Metadata.DestinationType == destinationType);

                // Hovering a non-device folder starts its open timer. Hovering a device folder or
                // any other item cancels a pending timer.
                if (targetItem is FolderViewModel targetFolder)
                {
                    if (!targetFolder.IsDeviceFolder)
                    {
                        // DragOver is raised repeatedly while hovering, so the timer is restarted
                        // only when the target folder changes.
                        if (CurrentDragOverState?.TargetFolder != targetFolder)
                        {
                            // Close current open task
                            CancelDragOverTask(CurrentDragOverState);

                            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                            Task openFolderTask =
                                OpenFolderAfterDelayAsync(targetFolder, 1000, cancellationTokenSource.Token);

                            // Same lock as the finally block in OpenFolderAfterDelayAsync and
                            // CancelDragOverTask, so these state writes do not interleave.
                            lock (this)
                            {
                                CurrentDragOverState = new DragOverState
                                {
                                    TargetFolder = targetFolder,
                                    CancellationTokenSource = cancellationTokenSource,
                                    OpenFolderTask = openFolderTask
                                };
                            }
                        }
                    }
                    else
                    {
                        CancelDragOverTask(CurrentDragOverState);
                    }
                }
                else
                {
                    CancelDragOverTask(CurrentDragOverState);
                }

                // The policy gets the same target used for matching and may set Effects itself;
                // its export is disposed after each call.
                if (policyFactory == null)
                {
                    dropInfo.Effects = DragDropEffects.None; // unable to support incompatible types
                }
                else
                {
                    using (ExportLifetimeContext<IDragOverPolicyProvider> context = policyFactory.CreateExport())
                    {
                        context.Value.Execute(dropInfo, targetItem);
                    }
                }
            }
        }

        /// <summary>
        /// After the delay, takes a snapshot of the sibling folders under the lock, updates
        /// selection flags on the GUI thread outside it, then publishes the folder. Cancellation
        /// during the delay throws TaskCanceledException, which ends the method without selecting
        /// anything.
        /// </summary>
        private async Task OpenFolderAfterDelayAsync(FolderViewModel targetFolder, int delayMillisecs,
                CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(delayMillisecs, cancellationToken);

                List<FolderViewModel> folders = null;
                lock (_itemsSource)
                {
                    folders = _itemsSource.OfType<FolderViewModel>().Except(new[] { targetFolder }).ToList();
                }

                SafeGuiInvoker.TryInvoke(() =>
                {
                    folders.ForEach(i => i.IsSelected = false);
                    targetFolder.IsSelected = true;
                }, true);

                _folderSelected.Publish(targetFolder.Subject);
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                // This timer's state is cleared whether the folder opened or the wait was
                // cancelled, so a later hover starts a new timer. A newer hover's state is kept.
                lock (this)
                {
                    if (CurrentDragOverState?.CancellationTokenSource?.Token == cancellationToken)
                        CurrentDragOverState = null;
                }
            }
        }

        /// <summary>
        /// A drop whose Effects DragOver left at None is ignored.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Effects == DragDropEffects.None)
            {
                return;
            }

            object targetItem = dropInfo.TargetItem ?? this;

            object payload;
            // For a DataObject the drag source's own data is used when present, so the agent sees
            // the original object.
            if (!(dropInfo.Data is DataObject))
            {
                payload = dropInfo.Data;
            }
            else if (dropInfo.DragInfo?.Data != null)
            {
                payload = dropInfo.DragInfo.Data;
            }
            else
            {
                payload = dropInfo.Data;
            }

            Type sourceType;
            // The source type is resolved the same way as in DragOver, so a drop matches the agent
            // registered for the type that was dragged over.
            if (payload is PresetDragDropDataObject dragDropDataObject)
            {
                sourceType = dragDropDataObject.SourceItem.GetType();
            }
            else
            {
                sourceType = payload.GetType();
            }

            Type destinationType = targetItem.GetType();

            ExportFactory<IDropPayloadAgentProvider, IDropPayloadAgentMetadata> agentFactory = _dropPayloadAgents
                .FirstOrDefault(i => i.Metadata.SourceType == sourceType
                                     && i.Metadata.DestinationType == destinationType &&
                                     i.Metadata.Action == dropInfo.Effects);

            // With no matching agent the drop does nothing and IsBusy is unchanged.
            if (agentFactory != null)
            {
                // IsBusy and the Complete handler are set before Apply, so even an agent that
                // completes during Apply clears IsBusy and has its export disposed.
                IsBusy = true;

                _payloadAgentLtc = agentFactory.CreateExport();
                _payloadAgentLtc.Value.Complete += ApplyDropCompleteEvent;
                _payloadAgentLtc.Value.Apply(dropInfo, targetItem);
            }
        }

        /// <summary>
        /// Unhooks from the sender, clears IsBusy and disposes the export stored by the most recent
        /// Drop.
        /// </summary>
        private void ApplyDropCompleteEvent(object sender, EventArgs e)
        {
            ((IDropPayloadAgentProvider)sender).Complete -= ApplyDropCompleteEvent;

            IsBusy = false;

            _payloadAgentLtc.DisposeOf();
        }

        /// <summary>
        /// Dropped, DragDropOperationFinished and DragCancelled are required by IDropTarget but
        /// need no handling here.
        /// </summary>
        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
        }

        /// <summary>
        /// Publishes the exception as a log entry titled for drag-drop and returns true to report
        /// it as handled.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                new LogExceptionInfo
                {
                    Exception = exception,
                    Title = "Drag Drop failure"
                });
            return true;
        }

        /// <summary>
        /// When the level has no children left, publishes its own folder so the selection moves to
        /// it. The check holds the lock, but publishing happens after the lock is released.
        /// </summary>
        private void NotifyIfEmpty()
        {
            lock (_itemsSource)
            {
                if (_itemsSource.Any())
                {
                    return;
                }
            }

            _folderSelected.Publish(Subject);
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Leaving the list cancels any pending folder-open timer.
        /// </summary>
        public void DragLeave(IDropInfo dropInfo)
        {
            CancelDragOverTask(CurrentDragOverState);
        }

        /// <summary>
        /// Cancelling first makes a pending delay end. The state is cleared only if it is still
        /// current, so a newer hover's state set meanwhile is kept. A null state is accepted.
        /// </summary>
        private void CancelDragOverTask(DragOverState dragOverState)
        {
            dragOverState?.CancellationTokenSource?.Cancel();

            lock (this)
            {
                if (CurrentDragOverState == dragOverState)
                    CurrentDragOverState = null;
            }
        }

        /// <summary>
        /// Runs its body once, guarded by _isDisposed. It unhooks every handler hooked in the
        /// constructor and Init, then disposes each child view model that implements IDisposable
        /// before clearing the list.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _items.CurrentChanged -= View_CurrentChanged;
                    _folderSelected.Unsubscribe(FolderSelected);

                    Subject.PropertyChanged -= Subject_PropertyChanged;
                    Subject.PresetAdded -= Subject_PresetAdded;
                    Subject.PresetRemoved -= Subject_PresetRemoved;
                    Subject.FolderAdded -= Subject_FolderAdded;
                    Subject.FolderRemoved -= Subject_FolderRemoved;
                    Subject.OrderChanged -= Subject_OrderChanged;

                    lock (_itemsSource)
                    {
                        _itemsSource.CollectionChanged -= ItemsSource_CollectionChanged;

                        _itemsSource.OfType<IDisposable>().ToList().ForEach(i => i.Dispose());
                        _itemsSource.Clear();
                    }

                    _presetLibConnection.Ready -= LibraryReady;
                    _presetLibConnection.NotReady -= LibraryNotReady;

                    CurrentUserSecuityPrincipal.StaticPropertyChanged -=
                        CurrentUserSecuityPrincipal_StaticPropertyChanged;
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Disposes managed resources and tells the garbage collector to skip finalisation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// One hover: the folder being hovered, the source that cancels its timer, and the timer
        /// task.
        /// </summary>
        private class DragOverState
        {
            public FolderViewModel TargetFolder { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; }
            public Task OpenFolderTask { get; set; }
        }
    }
}
