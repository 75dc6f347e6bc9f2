/*
 * Builds and maintains the explorer's list of physical and virtual devices, each holding
 * drive-module view models, and keeps one selection that holds either devices or modules. StartUp
 * runs once through StartCommand. It groups the observer's active modules by source device and
 * creates the device view models through the GUI invoker. It then attaches add and remove handlers
 * that keep _items current. Every access to _items happens under lock(_items), the same object
 * registered for WPF collection synchronization, while Devices is the sorted, filtered view bound
 * to it. Selection changes from SelectCommand or aggregator events are republished as aggregator
 * events and through SelectionChanged.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.Diagnostics;
using Daltetia.Session;
using System.Windows.Input;
using Daltetia.ModulePreset.Explorer.Module.Providers;
using Daltetia.ModulePreset.Infrastructure;
using static Daltetia.Session.CurrentSessionConfiguration;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Data;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// Shared creation means one instance serves both exports, so consumers of
    /// IDeviceModuleSelectionState read the same selection that the explorer view edits.
    /// </summary>
    [Export(typeof(ExplorerViewModel)), Export(typeof(IDeviceModuleSelectionState)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ExplorerViewModel : BindableBase, IDisposable, IDeviceModuleSelectionState
    {
        private readonly DriveModulesObserverProvider _modulesObserver;
        private readonly AttachedDeviceSupervisors _deviceSupervisors;
        private readonly System.ComponentModel.Composition.ExportFactory<DriveModuleViewModel> _driveModuleViewFact;
        private readonly System.ComponentModel.Composition.ExportFactory<Ip4AddressLenientFormatterProvider> _ipFormatter;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Backing list of device view models. Its own reference is both the lock object and the
        /// synchronization token, so any code touching it must hold lock(_items).
        /// </summary>
        private readonly ObservableCollection<DeviceViewModelBase> _items;
        private ExplorerViews _view;
        private readonly DelegateCommand _startCommand;
        private readonly DelegateCommand<DeviceViewModelBase> _locateCommand;
        private readonly DelegateCommand<DeviceViewModelBase> _selectCommand;
        private readonly ICommand _noItemsSelectedCommand;
        private readonly DelegateCommand<OutputDspViewModel> _outputDspDropFocusedCommand;

        /// <summary>
        /// Set when StartUp begins and never cleared, which keeps StartCommand's CanExecute false
        /// from then on.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Anchor for shift-range selection. It holds the last clicked device view model, or null
        /// after ClearDeviceSelection.
        /// </summary>
        private object _selectedItem;
        private bool _isDisposed;
        private bool _isEnabled = true;

        /// <summary>
        /// MEF fills this field import after the importing constructor returns, so the constructor
        /// never uses it; NewPhysicalDevice uses it later.
        /// </summary>
        [Import]
        private System.ComponentModel.Composition.ExportFactory<DevicePresetsViewModel> _devicePresetViewFact;

        [ImportingConstructor]
        public ExplorerViewModel(IEventAggregator eventAggregator,
            System.ComponentModel.Composition.ExportFactory<Ip4AddressLenientFormatterProvider> ipFormatter,
            DriveModulesObserverProvider modulesObserver,
            AttachedDeviceSupervisors deviceSupervisors,
            System.ComponentModel.Composition.ExportFactory<DriveModuleViewModel> driveModuleViewFact,
            BringChannelIntoFocusTuneViewCommand showInTuneViewCommand,
            ShowVirtualDevicesFlyoutCommand showVirtualDevicesCommand)
        {
            ShowVirtualDevicesCommand = showVirtualDevicesCommand;
            ShowInTuneViewCommand = showInTuneViewCommand;
            _driveModuleViewFact = driveModuleViewFact;
            _deviceSupervisors = deviceSupervisors;
            _modulesObserver = modulesObserver;
            _ipFormatter = ipFormatter;
            _eventAggregator = eventAggregator;
            View = ExplorerViews.Starting;

            _items = new ObservableCollection<DeviceViewModelBase>();
            // Registering _items as its own lock lets WPF accept collection changes raised from
            // other threads while that lock is held.
            BindingOperations.EnableCollectionSynchronization(_items, _items);

            // The default view is shared by every binding to _items, so all of them see the
            // sorting and filtering set here.
            Devices = CollectionViewSource.GetDefaultView(_items) as ListCollectionView;
            Devices.CustomSort = new DeviceComparer(CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameAscending);
            BindingOperations.EnableCollectionSynchronization(Devices, _items);
            Devices.Filter = DefaultFilter;

            Devices.CurrentChanged += SelectedModuleChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)Devices).CollectionChanged += (s, e) =>
            {
                // Every add or remove seen through the view recomputes whether the list or one of
                // the empty-state views is shown.
                RefreshView();
            };

            // CanExecute reads _started, so StartUp must call RaiseCanExecuteChanged after setting
            // it for bound controls to disable.
            _startCommand = new DelegateCommand(
                    async () => await StartUp(),
                    () => !_started);

            _locateCommand = new DelegateCommand<DeviceViewModelBase>(
                deviceVm =>
                {
                    // Null or not-ready devices are ignored; only a ready device's layout is
                    // searched.
                    if (deviceVm == null) return;
                    if (!deviceVm.Device.IsReady) return;

                    var winkEntity = deviceVm.Device.Layout.UncategorizedEntities
                    .OfType<Wink>().FirstOrDefault();
                    if (winkEntity!=null)
                    {
                        // Writing true and then false to the first Wink entity produces two value
                        // changes and leaves it false. Devices without a Wink entity are skipped.
                        winkEntity.Value = true;
                        winkEntity.Value = false;
                    }



                });
            _selectCommand = new DelegateCommand<DeviceViewModelBase>(
                deviceVm =>
                {
                    // Read before any clearing, because the clearing below can change IsSelected
                    // on this same item.
                    var preSelected = (deviceVm.IsSelected);
                    var control = (Keyboard.Modifiers & ModifierKeys.Control) ==
                                  ModifierKeys.Control;

                    var shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                    var allSelected = GetDeviceViewModels().Where(i => i.IsSelected).ToList();
                    // Entweder wird ohne Control etwas selektiert
                    // oder mit Control weitere Auswahl _erweitert_

                    // Ohne Control wird die bisherige Auswahl aufgehoben
                    if (!control) allSelected.ForEach(i => i.IsSelected = false);
                    
                    // Wenn Sift gehalten wird, wird das Selected auf warhr gesetzt
                    // der ganze Block zwischen den beiden alten Selected selektiert
                    if (!shift)
                    {
                        // Trace: without Control, clicking an unselected item selects it, clicking
                        // the only selected item deselects it, and clicking one of several
                        // selected items leaves only it selected. With Control held, the others
                        // stay selected, and clicking a selected item among several leaves it
                        // selected.
                        deviceVm.IsSelected = !preSelected || (allSelected.Count > 1 && allSelected.Contains(deviceVm));
                    }
                    else
                    {
                        // Shift extends the selection from the previous SelectedItem; with no
                        // anchor it falls back to toggling the clicked item.
                        var listed=SelectedItem as DeviceViewModelBase;
                        if (listed != null)
                        {
                            DeviceViewModelBase searchToItem= null;
		                    bool foundSearchToItem = false;

                            lock (_items)
                            {
                                // SkipWhile drops items until it meets the anchor or the clicked
                                // item, whichever comes first, and sets searchToItem to the other
                                // one. TakeWhile then keeps items up to and including
                                // searchToItem. Example: with _items A,B,C,D,E, anchor B and a
                                // shift-click on D, A is skipped, B sets the target to D, B, C and
                                // D are taken, and E stops the range. If the anchor is the clicked
                                // item, only that item is selected. The range follows _items
                                // order, not the sorted Devices view.
                                _items.OfType<DeviceViewModelBase>().SkipWhile(a =>
                                {
                                    if (a == listed)
                                        searchToItem = deviceVm;
                                    else if (a == deviceVm)
                                        searchToItem = listed;

                                    return searchToItem == null;
                                }).TakeWhile(a =>
                                {
                                    foundSearchToItem |= (a== searchToItem);
                                    return !foundSearchToItem || (a == searchToItem);
                                })
                                .ToList().ForEach(i => i.IsSelected = true);
                            }
                        }
                        else
                        {
                            deviceVm.IsSelected = !preSelected;

                        }
                    }
                    
                    // Stored after the selection change so that the next shift-click uses this
                    // item as its anchor.
                    SelectedItem = deviceVm;
                    
                    // Devices left selected are published as a device selection, which also clears
                    // module selection. An empty result publishes NoDriveModuleSelectionEvent
                    // instead.
                    var selected = GetDeviceViewModels().Where(i => i.IsSelected).ToList();
                    if (selected.Any())
                        DevicesSelected(selected.Select(i => i.Device).ToList());
                    else
                    {
                        _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Publish();
                        SelectionChanged?.Invoke(this, this);
                    }
                });

            _noItemsSelectedCommand = new DelegateCommand(
                () =>
                {
                    ClearSelection();
                });

            // Dispose removes these subscriptions using the same method delegates.
            _eventAggregator.GetEvent<DriveModulePresetExplorerSelectedEvent>().Subscribe(DriveModuleSelected);
            _eventAggregator.GetEvent<MultiDriveModulePresetExplorerSelectedEvent>().Subscribe(MultiDriveModuleSelected);
            _eventAggregator.GetEvent<DriveModulesPresetLoaded>().Subscribe(DriveModulePresetLoaded);
            // Delivered on the UI thread because the handler sets the bound IsEnabled.
            _eventAggregator.GetEvent<DevicePresetLoadingEvent>().Subscribe(SetInverseEnabled, ThreadOption.UIThread);
            _outputDspDropFocusedCommand = new DelegateCommand<OutputDspViewModel>(vm =>
            {
                vm.IsDropFocused = true;
            });

        }

        /// <summary>
        /// Disables the explorer while a device preset is loading and enables it again when the
        /// event reports false.
        /// </summary>
        private void SetInverseEnabled(bool isLoading)
        {
            IsEnabled = !isLoading;
        }

        private void DriveModulePresetLoaded(System.Collections.Generic.IEnumerable<IDriveModule> enumerable)
        {
            // The hash set gives constant-time membership tests while every module view model is
            // scanned.
            var driveModuleHashSet = new System.Collections.Generic.HashSet<IDriveModule>(enumerable);
            var drvMods = GetDriveViewModels().Where(a => driveModuleHashSet.Contains(a.Subject)).ToList();
            foreach (var driveModuleViewModel in drvMods)
            {
                // Only modules named in the loaded preset fire their trigger.
                driveModuleViewModel.PresetAppliedTrigger.Trigger(); 
            }
        }

        /// <summary>
        /// Clears module selection on every device first, then device selection, and always
        /// announces the empty state, even when nothing was selected.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var a in GetDeviceViewModels())
            {
                a.ClearModuleSelection();
            }

            ClearDeviceSelection();
            _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Publish();
            SelectionChanged?.Invoke(this, this);
        }

        /// <summary>
        /// Treats one module as a one-item list. Devices holding that module keep their module
        /// selection, all other devices are cleared, and the remaining selection is then published.
        /// </summary>
        private void DriveModuleSelected(Host.Infrastructure.DriveModule driveModule)
        {
            var list = new[] {driveModule};
            ClearDriveSelection(list);
            MultiDriveModuleSelected(list);
        }

        /// <summary>
        /// Publishes the modules whose view models report IsSelected, read across all devices,
        /// rather than the passed list. Device selection is cleared first so the two modes do not
        /// mix.
        /// </summary>
        private void MultiDriveModuleSelected(System.Collections.Generic.IEnumerable<Host.Infrastructure.DriveModule> enumerable)
        {

            ClearDeviceSelection();
            var driveModules = GetDriveViewModels().Where(a => a.IsSelected).Select(a => a.Subject).ToList();
            _eventAggregator.GetEvent<MultiplePresetDriveModulesSelectedEvent>().Publish(driveModules);
            SelectionChanged?.Invoke(this, this);
        }


        /// <summary>
        /// Module selection on every device is cleared before the device list is published, so only
        /// devices stay selected.
        /// </summary>
        private void DevicesSelected(System.Collections.Generic.List<IDevice> devices)
        {
            ClearDriveSelection();
            _eventAggregator.GetEvent<MultiplePresetDevicesSelectedEvent>().Publish(devices);
            SelectionChanged?.Invoke(this, this);
        }

        public event EventHandler<IDeviceModuleSelectionState> SelectionChanged;

        /// <summary>
        /// Computed on each access from a fresh snapshot of _items, so every read rebuilds the
        /// list.
        /// </summary>
        public List<IDevice> SelectedDevices => GetDeviceViewModels().Where(i => i.IsSelected).Select(i => i.Device).ToList();

        public List<Host.Infrastructure.DriveModule> SelectedModules => GetDriveViewModels().Where(i => i.IsSelected).Select(i => i.Subject).ToList();

        /// <summary>
        /// Devices and modules are never selected together, so whichever list holds items names
        /// the mode.
        /// </summary>
        public SelectionMode CurrentSelectionMode =>
            SelectedDevices.Any() ? SelectionMode.Device : SelectedModules.Any() ? SelectionMode.DriveModule : SelectionMode.None;

        /// <summary>
        /// Replacing CustomSort makes the view re-sort all items with the new comparer.
        /// </summary>
        private void Sort(PrepareDriveModuleSortTypeEnum deviceSortType)
        {
            Devices.CustomSort = new DeviceComparer(deviceSortType);
        }
        public ShowVirtualDevicesFlyoutCommand ShowVirtualDevicesCommand { get; }

        public ICommand StartCommand => _startCommand;
        public ICommand LocateCommand => _locateCommand;
        public ICommand SelectCommand => _selectCommand;
        public ICommand NoItemsSelectedCommand => _noItemsSelectedCommand;
        public ICommand OutputDspDropFocusedCommand => _outputDspDropFocusedCommand;
        public BringChannelIntoFocusTuneViewCommand ShowInTuneViewCommand { get; }

        public ExplorerViews View
        {
            get { return _view; }

            private set { SetProperty(ref _view, value); }
        }
        public object SelectedItem
        {
            get => _selectedItem; 
            set { SetProperty(ref _selectedItem, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; } 
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        

        public ListCollectionView Devices { get; }

        /// <summary>
        /// The guard and the flag make any repeat invocation return immediately.
        /// </summary>
        private async Task StartUp()
        {
            if (_started) return;
            _started = true;
            _startCommand.RaiseCanExecuteChanged();
            View = ExplorerViews.Starting;

            // The constructor already sorts by name ascending, so the comparer is replaced only
            // for other orders.
            if (CurrentSessionConfiguration.CurrentSortOrder != PrepareDriveModuleSortTypeEnum.NameAscending)
            {
                Sort(CurrentSessionConfiguration.CurrentSortOrder);
            }

            // With no discovery service available no devices are loaded and no change handlers
            // are attached.
            if (_deviceSupervisors.Availability == DiscoveryServiceAvailability.None)
            {
                View = ExplorerViews.NoDiscoveryServicesFound;
                _started = true;
                return;
            }

            // Grouping runs on a pool thread, and creating and inserting the view models is handed
            // to the GUI invoker. Each add still takes the lock because the physical and virtual
            // tasks both add to _items.
            var t1 = Task.Factory.StartNew(() =>
            {
                var physicalDevices = _modulesObserver.Physical.ActiveModules.GroupBy(i => i.SourceDevice).ToList();
                SafeGuiInvoker.TryInvoke(() =>
                {
                    foreach (var dm in physicalDevices)
                    {
                        // Physical devices get a presets view model through NewPhysicalDevice; the
                        // virtual devices below do not.
                        var d = NewPhysicalDevice(dm.Key);
                        foreach (var m in dm)
                        {
                            // Each module gets its own export lifetime context, which AddModule
                            // hands to the device view model.
                            var driveModuleViewModelExportLifetimeContext = _driveModuleViewFact.CreateExport();
                            driveModuleViewModelExportLifetimeContext.Value.Init(m);
                            d.AddModule(driveModuleViewModelExportLifetimeContext);
                        }

                        lock (_items)
                        {
                            _items.Add(d);
                        }
                    }
                }, true);
            });
            var t2 = Task.Factory.StartNew(() =>
            {
                var virtualDevices = _modulesObserver.Virtual.ActiveModules.GroupBy(i => i.SourceDevice).ToList();

                SafeGuiInvoker.TryInvoke(() =>
                {
                    foreach (var dm in virtualDevices)
                    {
                        var d = new VirtualDeviceViewModel(dm.Key, _eventAggregator);
                        foreach (var m in dm)
                        {
                            var driveModuleViewModelExportLifetimeContext = _driveModuleViewFact.CreateExport();
                            driveModuleViewModelExportLifetimeContext.Value.Init(m);
                            d.AddModule(driveModuleViewModelExportLifetimeContext);
                        }

                        lock (_items)
                        {
                            _items.Add(d);
                        }
                    }
                }, true);
            });

            // The add and remove handlers are attached only after both initial loads have finished
            // filling _items.
            await Task.WhenAll(t1, t2);

            _modulesObserver.Physical.ModuleAdded += Physical_ModuleAdded;
            _modulesObserver.Physical.ModuleRemoved += Physical_ModuleRemoved;
            _modulesObserver.Virtual.ModuleAdded += Virtual_ModuleAdded;
            _modulesObserver.Virtual.ModuleRemoved += Virtual_ModuleRemoved;
            // Later changes of the session's sort order re-sort the view.
            CurrentSessionConfiguration.StaticPropertyChanged += (o, ea) =>
            {
                if (ea.PropertyName == nameof(CurrentSessionConfiguration.CurrentSortOrder))
                {
                    Sort(CurrentSessionConfiguration.CurrentSortOrder);
                }
            };

            // Waits three seconds on a pool thread, then runs RefreshView on the synchronization
            // context captured here.
            var t = Task.Factory.StartNew(() => Task.Delay(TimeSpan.FromSeconds(3)).Wait());
            await t.ContinueWith(r =>
            {
                RefreshView();
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // The start command's condition turned false when start-up began; the
            // faulty-discovery path sets it again.
            _started = true;

        }

        /// <summary>
        /// Each physical device view model gets a DevicePresetsViewModel from the imported factory,
        /// initialized for that device.
        /// </summary>
        private PhysicalDeviceViewModel NewPhysicalDevice(IDevice device)
        {
            var presets = _devicePresetViewFact.CreateExport().Value;
            presets.Init(device);
            return new PhysicalDeviceViewModel(device, _eventAggregator, _ipFormatter) { DevicePresets = presets };
        }

        /// <summary>
        /// Finds an existing view model of the given type whose device DeviceIdentity.AreSame
        /// reports as the same. It returns null when there is none, and callers treat null as an
        /// unknown device.
        /// </summary>
        private TDevice GetDeviceViewModel<TDevice>(IDevice device)
            where TDevice: DeviceViewModelBase
        {
            lock (_items)
            {
                return _items.OfType<TDevice>().FirstOrDefault(i => DeviceIdentity.AreSame(i.Device, device));
            }
        }
        #region Selektion

        /// <summary>
        /// A device is cleared only if none of its modules is in exceptions; with a null list every
        /// device is cleared.
        /// </summary>
        internal void ClearDriveSelection(System.Collections.Generic.IEnumerable<Host.Infrastructure.DriveModule> exceptions = null)
        {
            // Example: D1 holds m1 and m2, D2 holds m3, and exceptions holds m1. D1 has a row
            // marked Skip, so it keeps its whole module selection, while D2 is cleared.
            var unselectDriveQuery = GetDeviceViewModels()
                .SelectMany(a => a.CopyDriveModules(), (device, module) =>
                    new {Device = device, Module = module, Skip = exceptions != null && exceptions.Contains(module.Subject)}).ToList();

            var tobeUnSelectedDevices = unselectDriveQuery
                    .GroupBy(a => a.Device).Where(a => !a.Any(dm => dm.Skip))
                    .Select(a => a.Key).ToList();

            foreach (var device in tobeUnSelectedDevices)
                device.ClearModuleSelection();
        }

        /// <summary>
        /// Returns a snapshot taken under the lock, so callers can iterate it or change selection
        /// without holding the lock.
        /// </summary>
        private System.Collections.Generic.List<DeviceViewModelBase> GetDeviceViewModels()
        {
            lock (_items)
            {
                return _items.OfType<DeviceViewModelBase>().ToList();
            }
        }
        

        /// <summary>
        /// Copies the device list under the lock, then gathers each device's CopyDriveModules
        /// outside it.
        /// </summary>
        private System.Collections.Generic.List<DriveModuleViewModel> GetDriveViewModels()
        {
            System.Collections.Generic.List<DeviceViewModelBase>  items;
            lock (_items)
            {
                items = _items.ToList();
            }
            var drive =items.SelectMany(a => a.CopyDriveModules()).ToList();
            return drive;
        }

        #endregion

        /// <summary>
        /// Any item shows the list. Otherwise it shows no devices, then no configured modules. If
        /// devices and active modules exist but none is listed yet, View keeps its previous value,
        /// for example Starting.
        /// </summary>
        private void RefreshView()
        {
            lock (_items)
            {
                if (_items.Any())
                {
                    View = ExplorerViews.DevicesWithModulesConfigured;
                    return;
                }
            }
            
            if (!_deviceSupervisors.AnyDevices)
            {
                View = ExplorerViews.NoDevicesFound;
            }
            else if (!_modulesObserver.Physical.ActiveModules.Any() && !_modulesObserver.Virtual.ActiveModules.Any())
            {
                View = ExplorerViews.NoModulesConfigured;
            }

        }
        private void SelectedModuleChanged(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Admits every item, so Devices shows all of _items.
        /// </summary>
        private bool DefaultFilter(object item)
        {
            return true;
        }

        #region xx

        /// <summary>
        /// Clears IsSelected on a snapshot of all devices and drops the shift anchor, leaving
        /// module selection untouched.
        /// </summary>
        internal void ClearDeviceSelection()
        {
            System.Collections.Generic.List<DeviceViewModelBase> tt;
            lock (_items)
            {
                tt = _items.ToList();
            }
            tt.ForEach(i => i.IsSelected = false);
            SelectedItem = null;
        }

        #endregion

        #region Dispose-Members
        
        /// <summary>
        /// The _isDisposed guard means repeated calls unsubscribe only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Devices.CurrentChanged -= SelectedModuleChanged;
                    _modulesObserver.Physical.ModuleAdded -= Physical_ModuleAdded;
                    _modulesObserver.Physical.ModuleRemoved -= Physical_ModuleRemoved;
                    _modulesObserver.Virtual.ModuleAdded -= Virtual_ModuleAdded;
                    _modulesObserver.Virtual.ModuleRemoved -= Virtual_ModuleRemoved;
                    _eventAggregator.GetEvent<DriveModulePresetExplorerSelectedEvent>().Unsubscribe(DriveModuleSelected);
                    _eventAggregator.GetEvent<MultiDriveModulePresetExplorerSelectedEvent>().Unsubscribe(MultiDriveModuleSelected);
                    _eventAggregator.GetEvent<DriveModulesPresetLoaded>().Unsubscribe(DriveModulePresetLoaded);
                    _eventAggregator.GetEvent<DevicePresetLoadingEvent>().Unsubscribe(SetInverseEnabled);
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
        #endregion

        /// <summary>
        /// Removes the module's view model from its physical device and ignores unknown devices or
        /// modules. A device left with no modules is removed from _items and disposed.
        /// </summary>
        private void Physical_ModuleRemoved(object sender, DriveModuleRemovedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                var device = GetDeviceViewModel<PhysicalDeviceViewModel>(e.Module.SourceDevice);
                if (device == null)
                    return;

                var module = device.FirstOrDefault(i => Equals(i, e.Module));
                if (module == null)
                    return;

                device.RemoveModule(module);

                if (!device.Modules.IsEmpty)
                    return;

                lock (_items)
                {
                    // The view's current item steps back before the removal, inside the same lock
                    // as the collection change.
                    Devices.MoveCurrentToPrevious();
                    _items.Remove(device);
                }
                device?.Dispose();
            }, true);
        }

        /// <summary>
        /// Adds the module to the existing device, or creates the device with this module as its
        /// first. A module whose LogicalName the device already holds is skipped, so a repeated add
        /// event does not duplicate it.
        /// </summary>
        private void Physical_ModuleAdded(object sender, DriveModuleAddedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                DeviceViewModelBase device = GetDeviceViewModel<PhysicalDeviceViewModel>(e.Module.SourceDevice);
                if (device == null)
                {
                    device = NewPhysicalDevice(e.Module.SourceDevice);
                    var driveModuleViewModelExportLifetimeContext = _driveModuleViewFact.CreateExport();
                    driveModuleViewModelExportLifetimeContext.Value.Init(e.Module);
                    device.AddModule(driveModuleViewModelExportLifetimeContext);
                    lock (_items)
                    {
                        _items.Add(device);
                    }
                }
                else
                {
                    // Duplicates are detected by LogicalName here, while removal matches modules
                    // with Equals.
                    if (device.FirstOrDefault(m => m.LogicalName == e.Module.LogicalName) != null)
                        return;
                    var driveModuleViewModelExportLifetimeContext = _driveModuleViewFact.CreateExport();
                    driveModuleViewModelExportLifetimeContext.Value.Init(e.Module);
                    device.AddModule(driveModuleViewModelExportLifetimeContext);
                }
            }, true);
        }

        /// <summary>
        /// Same steps as Physical_ModuleRemoved for virtual devices. Debug.Assert checks in debug
        /// builds that RemoveModule reported success.
        /// </summary>
        private void Virtual_ModuleRemoved(object sender, DriveModuleRemovedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                var device = GetDeviceViewModel<VirtualDeviceViewModel>(e.Module.SourceDevice);
                if (device == null)
                    return;

                var module = device.FirstOrDefault(i => Equals(i, e.Module));
                if (module == null)
                    return;
                var removed = device.RemoveModule(module);
                Debug.Assert(removed);
                if (!device.Modules.IsEmpty)
                    return;

                lock (_items)
                {
                    Devices.MoveCurrentToPrevious();
                    _items.Remove(device);
                }
                device?.Dispose();
            }, true);
        }

        /// <summary>
        /// Virtual counterpart of Physical_ModuleAdded. New virtual devices get no presets view
        /// model.
        /// </summary>
        private void Virtual_ModuleAdded(object sender, DriveModuleAddedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                DeviceViewModelBase device = GetDeviceViewModel<VirtualDeviceViewModel>(e.Module.SourceDevice);
                if (device == null)
                {
                    device = new VirtualDeviceViewModel(e.Module.SourceDevice, _eventAggregator);
                    var driveModuleViewModelExportLifetimeContext = _driveModuleViewFact.CreateExport();
                    driveModuleViewModelExportLifetimeContext.Value.Init(e.Module);
                    device.AddModule(driveModuleViewModelExportLifetimeContext);
                    lock (_items)
                    {
                        _items.Add(device);
                    }
                }
                else
                {
                    if (device.FirstOrDefault(m => m.LogicalName == e.Module.LogicalName) != null)
                        return;
                    var driveModuleViewModelExportLifetimeContext = _driveModuleViewFact.CreateExport();
                    driveModuleViewModelExportLifetimeContext.Value.Init(e.Module);
                    device.AddModule(driveModuleViewModelExportLifetimeContext);
                }
            }, true);
        }
    }
}
