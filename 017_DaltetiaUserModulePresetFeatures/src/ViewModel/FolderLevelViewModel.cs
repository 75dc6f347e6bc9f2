/*
 * Presents one folder's subfolders and presets as child view models, keeps that list in step with
 * the folder model's add, remove and reorder events, and acts as a drag-and-drop target. Init must
 * run after construction: it sets Subject, fills _itemsSource with folders first and presets
 * after, and subscribes to the folder's events, which Dispose later removes. Selection leaves
 * through FolderSelectedEvent and PresetSelectedEvent, and FolderSelectedEvent also comes back in
 * to move the current item of _items. Drag hover and drop pick a policy or agent whose metadata
 * matches the source and destination types, and hovering over a non-device subfolder for one
 * second selects it. Every access to _itemsSource locks the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.IO;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel;

[System.Diagnostics.DebuggerDisplay("Folder Level: {Name,nq}")]
[Export(typeof(FolderLevelViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class FolderLevelViewModel : LevelItemViewModelBase, IDisposable, IDropTarget
{
    /// <summary>
    /// Searched in DragOver by SourceType and DestinationType; the first match wins.
    /// </summary>
    private readonly IEnumerable<ExportFactory<IDragOverPolicyProvider, IDragOverPolicyMetadata>> _dragOverPolicies;
    /// <summary>
    /// Searched in Drop by SourceType, DestinationType and an Action equal to the drop's effects,
    /// so Copy and Move can resolve to different agents.
    /// </summary>
    private readonly IEnumerable<ExportFactory<IDropPayloadAgentProvider, IDropPayloadAgentMetadata>> _dropPayloadAgents;

    [ImportingConstructor]
    public FolderLevelViewModel(
        IEventAggregator eventAggregator,
        IDeviceModuleSelectionState deviceModuleSelectionState,
        PinnedDeviceMemoryState pinnedDeviceMemoryState,
        [ImportMany] IEnumerable<ExportFactory<IDragOverPolicyProvider, IDragOverPolicyMetadata>> dragOverPolicies,
        [ImportMany] IEnumerable<ExportFactory<IDropPayloadAgentProvider, IDropPayloadAgentMetadata>> dropPayloadAgents
    )
    {
        _dragOverPolicies = dragOverPolicies;
        _dropPayloadAgents = dropPayloadAgents;

        _selectedPreset = null;

        // Turns on name editing for a preset or folder child; any other BindableBase passed in is
        // ignored.
        EditNameCommand = new DelegateCommand<BindableBase>((item) =>
        {
            if (item is PresetInfoViewModel presetInfoViewModel)
            {
                presetInfoViewModel.IsEditingName = true;
            }
            if (item is FolderViewModel folderViewModel)
            {
                folderViewModel.IsEditingName = true;
            }
        }
        );
        PresetPreviewMouseDownCommand = new DelegateCommand<PresetInfoViewModel>(PreviewMouseDown);
        FolderPreviewMouseDownCommand = new DelegateCommand<FolderViewModel>(PreviewMouseDown);
        // Publishes this level's own folder rather than a child; the lambda reads _folderSelected
        // only when run, so assigning that field afterwards is fine.
        MakeSelectedCommand = new DelegateCommand(() =>
        {
            _folderSelected.Publish(Subject);
        });
        _folderSelected = eventAggregator.GetEvent<FolderSelectedEvent>();
        _presetSelected = eventAggregator.GetEvent<PresetSelectedEvent>();
        // This instance also publishes the event, so selecting a subfolder here comes back into
        // FolderSelected, which moves the current item to match.
        _folderSelected.Subscribe(FolderSelected, ThreadOption.UIThread);
        // Currency changes on the collection view go through the same selection path as mouse
        // clicks.
        _items.CurrentChanged += View_CurrentChanged;

        _eventAggregator = eventAggregator;
        _deviceModuleSelectionState = deviceModuleSelectionState;
        _pinnedDeviceMemoryState = pinnedDeviceMemoryState;
    }

    public ICommand MakeSelectedCommand { get; }

    private void PreviewMouseDown(PresetInfoViewModel preset)
    {
        SelectPreset(preset);
    }

    /// <summary>
    /// The stored preset lets View_CurrentChanged skip republishing when the same preset becomes
    /// current again.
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
    /// Clears the stored preset so a later return to that preset is published again.
    /// </summary>
    private void SelectFolder(FolderViewModel folder)
    {
        _selectedPreset = null;
        _folderSelected.Publish(folder.Subject);
    }

    public ICommand EditNameCommand
    {
        get;
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public ICommand PresetPreviewMouseDownCommand
    {
        get;
    }

    public DelegateCommand<FolderViewModel> FolderPreviewMouseDownCommand
    {
        get;
    }

    private PresetInfoViewModel? _selectedPreset;

    public PresetInfoViewModel? SelectedPreset => _selectedPreset;

    public bool IsEditingName
    {
        get => _isEditingName;
        set => SetProperty(ref _isEditingName, value);
    }

    public bool IsDeviceFolder
    {
        get => Subject.IsDeviceFolder;
    }

    public string? Name
    {
        get => _name;
        set
        {
            // The model is written only on a real change; Subject_PropertyChanged sets _name
            // directly, so a rename coming from the model does not write back.
            if (!SetProperty(ref _name, value)) return;
            Subject.Name = value;
        }
    }

    public object? SelectedItem
    {
        get => _selectedItem;
        set
        {
            SetProperty(ref _selectedItem, value);
        }
    }

    public bool IsEmpty
    {
        get => _isEmpty;
        private set => SetProperty(ref _isEmpty, value);
    }

    /// <summary>
    /// The root provider must be an IUserDriveModulePresetLibraryProvider; the cast throws for any
    /// other type.
    /// </summary>
    internal void Init(Folder folder)
    {
        Subject = folder;
        _presetLibProvider = (IUserDriveModulePresetLibraryProvider)folder.Root.Provider!;
        _name = folder.Name;

        // Folders are added before presets, setting up the folders-then-presets order that
        // Subject_FolderAdded and Subject_PresetAdded insert into.
        var subFolders = Subject.SubItems.OfType<Folder>().Select(x => new FolderViewModel(x, _presetLibProvider, this._deviceModuleSelectionState, this._pinnedDeviceMemoryState));
        lock (_itemsSource)
        {
            _itemsSource.AddRange(subFolders);

            var presets = Subject.SubItems.OfType<DriveModulePresetInfo>().Select(p => new PresetInfoViewModel(p, _deviceModuleSelectionState, _pinnedDeviceMemoryState));
            _itemsSource.AddRange(presets);

            // The handler is attached only after the initial fill, so the empty state is set by
            // the explicit call below.
            _itemsSource.CollectionChanged += ItemsSource_CollectionChanged;
        }

        Subject.PropertyChanged += Subject_PropertyChanged;
        Subject.PresetAdded += Subject_PresetAdded;
        Subject.PresetRemoved += Subject_PresetRemoved;
        Subject.FolderAdded += Subject_FolderAdded;
        Subject.FolderRemoved += Subject_FolderRemoved;
        Subject.OrderChanged += Subject_OrderChanged;

        // Initialize the empty state
        ItemsSource_CollectionChanged(null, null);

        RaisePropertyChanged(nameof(IsDeviceFolder));
        RaisePropertyChanged(nameof(Name));
    }

    /// <summary>
    /// Rebuilds the list in the order of e.Items, reusing existing child view models; entries with
    /// no matching view model are skipped, and children not listed in e.Items leave the list.
    /// </summary>
    private void Subject_OrderChanged(object? sender, OrderChangedEventArgs e)
    {
        lock (_itemsSource)
        {
            var folders = _itemsSource.OfType<FolderViewModel>().ToList();
            var presets = _itemsSource.OfType<PresetInfoViewModel>().ToList();

            _itemsSource.Clear();
            foreach (var s in e.Items)
            {
                if (s is Folder folder)
                {
                    var fView = folders.FirstOrDefault(i => i.Subject == folder);
                    if (fView != null) _itemsSource.Add(fView);
                }
                else if (s is DriveModulePresetInfo preset)
                {
                    var pView = presets.FirstOrDefault(i => i.Subject == preset);
                    if (pView != null) _itemsSource.Add(pView);
                }
            }
        };
    }

    /// <summary>
    /// Ignores both arguments, which lets Init call it with nulls.
    /// </summary>
    private void ItemsSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs? e)
    {
        lock (_itemsSource)
        {
            IsEmpty = !_itemsSource.Any();
        };
    }

    private void Subject_FolderRemoved(object? sender, FolderRemovedEventArgs e)
    {
        lock (_itemsSource)
        {
            var fView = _itemsSource.OfType<FolderViewModel>().FirstOrDefault(i => i.Subject == e.Folder);
            _itemsSource.Remove(fView);
        };
        // Called after the lock is released, so the published event does not run while the
        // collection is held.
        NotifyIfEmpty();
    }

    private void Subject_FolderAdded(object? sender, FolderAddedEventArgs e)
    {
        lock (_itemsSource)
        {
            // Inserts after the last folder: for [F1, F2, P1] the last folder is at 1 and the new
            // one goes to 2; with no folders IndexOf(null) gives -1 and it goes to 0.
            var i = _itemsSource.IndexOf(_itemsSource.LastOrDefault(x => x is FolderViewModel));
            _itemsSource.Insert(++i, new FolderViewModel(e.Folder, _presetLibProvider!, _deviceModuleSelectionState!, _pinnedDeviceMemoryState));
        };
    }

    private void Subject_PresetRemoved(object? sender, PresetRemovedEventArgs e)
    {
        lock (_itemsSource)
        {
            // First throws when no child wraps the removed preset.
            var pView = _itemsSource.OfType<PresetInfoViewModel>().First(i => i.Subject == e.PresetInfo);
            _itemsSource.Remove(pView);
        };
        NotifyIfEmpty();
    }

    private void Subject_PresetAdded(object? sender, PresetAddedEventArgs e)
    {
        lock (_itemsSource)
        {
            // For [F1, P1, P2] i is 2 and the new preset goes to 3. For [F1, F2] i is -1, becomes
            // 1, and the preset goes to 2, the end. For an empty list it goes to 0.
            var i = _itemsSource.IndexOf(_itemsSource.LastOrDefault(x => x is PresetInfoViewModel));
            if (_itemsSource.Any() && i == -1)
            {
                // No presets in here. All are folders.
                i = _itemsSource.Count - 1;
            }
            _itemsSource.Insert(++i, new PresetInfoViewModel(e.PresetInfo, _deviceModuleSelectionState, _pinnedDeviceMemoryState));
        };
    }

    private void Subject_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // Copies into the field, bypassing the Name setter so the value is not written back to
            // Subject.
            case nameof(NodeBase.Name):
                _name = Subject.Name;
                RaisePropertyChanged(nameof(Name));
                break;
            case nameof(Folder.IsDeviceFolder):
                // Raised through SafeInvoker, as this notification may arrive from another thread.
                SafeInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Folder.IsDeviceFolder)), true);
                break;
            default:
                break;
        }
    }

    private void View_CurrentChanged(object? sender, EventArgs e)
    {
        var item = _items.CurrentItem;
        if (item is PresetInfoViewModel preset)
        {
            // Republishes only when the preset differs from the one already selected.
            if (_selectedPreset != preset)
            {
                SelectPreset(preset);
            }
        }
        else if (item is FolderViewModel folder)
        {
            lock (_itemsSource)
            {
                // Clears IsSelected on every child folder so at most one stays marked before the
                // chosen one is set.
                _itemsSource.OfType<FolderViewModel>().ToList().ForEach(i => i.IsSelected = false);
            };
            folder.IsSelected = true;
            SelectFolder(folder);
        }
    }

    /// <summary>
    /// Holds the single pending hover timer; replaced and cleared under lock(this).
    /// </summary>
    private DragOverState? CurrentDragOverState { get; set; }

    public void DragOver(IDropInfo dropInfo)
    {
        // Device preset payloads always get Copy and skip the policy lookup, cancelling any
        // pending hover timer.
        if (dropInfo.Data is DevicePresetDropDataObject || dropInfo.DragInfo?.Data is DevicePresetDropDataObject)
        {
            dropInfo.Effects = DragDropEffects.Copy;
            CancelDragOverTask(CurrentDragOverState);
        }
        else
        {
            // For PresetDragDropDataObject the type of its SourceItem is used, so policies are
            // keyed by the dragged item's type, not the wrapper's.
            var sourceType = dropInfo.Data is PresetDragDropDataObject presetDataObject
                ? presetDataObject.SourceItem.GetType()
                : dropInfo.Data!.GetType();

            // With no target item, the drop targets this folder level itself.
            var destinationType = (dropInfo.TargetItem ?? this).GetType();

            var dragOverPolicy = _dragOverPolicies.FirstOrDefault(i => i.Metadata.SourceType == sourceType && i.Metadata.DestinationType == destinationType);

            if (dropInfo.TargetItem is FolderViewModel targetFolder)
            {
                if (!targetFolder.IsDeviceFolder)
                {
                    // While the pointer stays on the same folder the running timer is kept;
                    // DragOver fires repeatedly, and restarting it each time would stop the 1000
                    // ms delay from ever elapsing.
                    if (CurrentDragOverState?.TargetFolder != targetFolder)
                    {
                        CancelDragOverTask(CurrentDragOverState);
                        var cancellationTokenSource = new CancellationTokenSource();
                        var openFolderTask = OpenFolderAfterDelayAsync(targetFolder, 1000, cancellationTokenSource.Token);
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

            // Effects of None make Drop return early; otherwise the matched policy sets the
            // effects.
            if (dragOverPolicy is null)
            {
                dropInfo.Effects = DragDropEffects.None;
            }
            else
            {
                // A fresh policy export is created for each DragOver call and disposed at the end
                // of this scope.
                using var dragOverProviderLtc = dragOverPolicy.CreateExport();
                dragOverProviderLtc!.Value.Execute(dropInfo, dropInfo.TargetItem ?? this);
            }
        }
    }
    /// <summary>
    /// After the delay, other child folders are deselected and the target selected on the GUI
    /// thread, then the target folder is published; cancellation makes Task.Delay throw
    /// TaskCanceledException, which is swallowed.
    /// </summary>
    private async Task OpenFolderAfterDelayAsync(FolderViewModel targetFolder, int delayMillisecs, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(delayMillisecs, cancellationToken);
            List<FolderViewModel> folders = null!;
			
            lock (_itemsSource)
            {
                // A snapshot is taken under the lock so the GUI callback does not enumerate the
                // shared collection.
                folders = _itemsSource.OfType<FolderViewModel>().Except([targetFolder]).ToList();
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
            // Ignore task cancellation
        }
        finally
        {
            // The state is cleared whether the timer fired or was cancelled, as long as it still
            // belongs to this timer. A continued hover over the same folder then starts a fresh
            // 1000 ms timer on the next DragOver.
            lock (this)
            {
                // Compares tokens so a timer finishing late does not clear a newer state set for
                // another folder.
                if (CurrentDragOverState?.CancellationTokenSource?.Token == cancellationToken)
                    CurrentDragOverState = null;
            }

        }
    }

    public void Drop(IDropInfo dropInfo)
    {
        if (dropInfo.Effects == DragDropEffects.None)
            return;

        var destination = dropInfo.TargetItem ?? this;
        // A DataObject payload gives way to DragInfo.Data when present, so the agent lookup sees
        // the dragged object rather than the wrapper.
        var payload = dropInfo.Data is DataObject
            ? dropInfo.DragInfo?.Data ?? dropInfo.Data
            : dropInfo.Data;
        var sourceType = payload is PresetDragDropDataObject dragDropDataObject
            ? dragDropDataObject.SourceItem.GetType()
            : payload.GetType();
        var destinationType = destination.GetType();

        this._agent = _dropPayloadAgents.FirstOrDefault(i => i.Metadata.SourceType == sourceType && i.Metadata.DestinationType == destinationType && i.Metadata.Action == dropInfo.Effects);
        if (this._agent != null)
        {
            // IsBusy stays true until the agent raises Complete.
            IsBusy = true;
            (_agentLtc = this._agent.CreateExport())!.Value.Complete += ApplyDropCompleteEvent;
            this._agentLtc!.Value.Apply(dropInfo, destination);
        }
    }

    /// <summary>
    /// Detaches itself, clears IsBusy and disposes the agent's lifetime context stored by Drop.
    /// </summary>
    private void ApplyDropCompleteEvent(object? sender, EventArgs e)
    {
        ((IDropPayloadAgentProvider)sender!).Complete -= ApplyDropCompleteEvent;
        IsBusy = false;
        this._agentLtc!.DisposeOf();
    }

    /// <summary>
    /// Sends the exception to the log as a drag-drop failure and returns true to mark it handled.
    /// </summary>
    public bool TryCatchOccurredException(Exception exception)
    {
        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = exception, Title = "Drag Drop failure" });
        return true; /* Mark as handled */
    }

    /// <summary>
    /// When the last child is removed, this folder itself is published so selection moves off the
    /// removed child; publishing happens outside the lock.
    /// </summary>
    private void NotifyIfEmpty()
    {
        lock (_itemsSource)
        {
            if (_itemsSource.Any()) return;
        }
        _folderSelected.Publish(Subject);
    }

    public void DragEnter(IDropInfo dropInfo)
    {
    }

    public void DragLeave(IDropInfo dropInfo)
    {
        // Leaving the target stops any pending hover timer.
        CancelDragOverTask(CurrentDragOverState);
    }

    /// <summary>
    /// Cancels the timer, then clears the state only if it is still the same object, so a newer
    /// state set meanwhile survives; a null state does nothing.
    /// </summary>
    private void CancelDragOverTask(DragOverState? dragOverState)
    {
        dragOverState?.CancellationTokenSource?.Cancel();
        lock (this)
        {
            if (CurrentDragOverState == dragOverState)
                CurrentDragOverState = null;
        }
    }

    /// <summary>
    /// Only direct child folders are matched; MoveCurrentTo raises CurrentChanged, which runs
    /// View_CurrentChanged for the folder.
    /// </summary>
    private void FolderSelected(Folder folder)
    {
        lock (_itemsSource)
        {
            var matchingSubItem = _itemsSource.OfType<FolderViewModel>().FirstOrDefault(d => d.Subject == folder);
            if (matchingSubItem is not null)
            {
                SafeGuiInvoker.TryInvoke(() => _items.MoveCurrentTo(matchingSubItem), true);
            }
        };
    }

    /// <summary>
    /// Ties one hover target to its cancellation source and delayed task so they can be checked and
    /// cancelled together.
    /// </summary>
    private sealed class DragOverState
    {
        public FolderViewModel TargetFolder { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; }
        public Task OpenFolderTask { get; set; }
    }

    private bool _isDisposed;
    private IUserDriveModulePresetLibraryProvider? _presetLibProvider;
    private readonly IEventAggregator _eventAggregator;
    private readonly FolderSelectedEvent _folderSelected;
    private readonly PresetSelectedEvent _presetSelected;
    private string? _name;
    private bool _isEditingName;
    private bool _isEmpty;
    private bool _isBusy;
    private object? _selectedItem;
    private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
    private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;
    private ExportLifetimeContext<IDropPayloadAgentProvider>? _agentLtc;
    private ExportFactory<IDropPayloadAgentProvider, IDropPayloadAgentMetadata>? _agent;

    /// <summary>
    /// Repeated calls do nothing after the first; child view models that are IDisposable are
    /// disposed before the list is cleared.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
                _items.CurrentChanged -= View_CurrentChanged;
                Subject.PropertyChanged -= Subject_PropertyChanged;
                Subject.PresetAdded -= Subject_PresetAdded;
                Subject.PresetRemoved -= Subject_PresetRemoved;
                Subject.FolderAdded -= Subject_FolderAdded;
                Subject.FolderRemoved -= Subject_FolderRemoved;
                Subject.OrderChanged -= Subject_OrderChanged;
                _folderSelected.Unsubscribe(FolderSelected);

                lock (_itemsSource)
                {
                    _itemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
                    _itemsSource.OfType<IDisposable>().ToList().ForEach(i => i.Dispose());
                    _itemsSource.Clear();
                }
            }

            _isDisposed = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
