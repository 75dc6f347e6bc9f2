/*
 * Holds the shared device list for the module explorer and the View state that picks which screen
 * is shown. StartCommand runs StartUp once. If discovery services exist, StartUp builds device
 * view models for physical and virtual modules, grouped by source device, on two pool tasks. It
 * then subscribes to module added and removed events to keep the list current, and after a
 * three-second pause refreshes View. Each device view model gets a presets view model and one
 * DriveModuleViewModel per module, all made from export factories.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;

#endregion

// ReSharper disable PossibleMultipleEnumeration

// ReSharper disable AssignNullToNotNullAttribute

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    [Export(typeof(ExplorerViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ExplorerViewModel : BindableBase, IDisposable
    {
        [Import]
        private DriveModulesObserverProvider _modulesObserver;

        [Import]
        private AttachedDeviceSupervisors _deviceSupervisors;

        [Import]
        private ExportFactory<DriveModuleViewModel> _driveModuleViewFact;

        [Import]
        private ExportFactory<DevicePresetsViewModel> _devicePresetViewFact;

        /// <summary>
        /// Source list behind Items. Devices are added from pool tasks through SafeGuiInvoker and
        /// from module events on the UI thread.
        /// </summary>
        private readonly ObservableCollection<DeviceViewModelBase> _items;
        private ExplorerViews _view;
        /// <summary>
        /// Default collection view over _items; binding, the current item and the emptiness check
        /// in RefreshView all go through this view.
        /// </summary>
        private readonly ICollectionView _itemsView;
        private readonly DelegateCommand _startCommand;
        private readonly DelegateCommand<DeviceViewModelBase> _locateCommand;
        private readonly DelegateCommand<OutputDspViewModel> _outputDspDropFocusedCommand;
        /// <summary>
        /// Guards StartUp against running twice and drives CanExecute for StartCommand.
        /// </summary>
        private bool _started;
        private bool _disposed;

        public ExplorerViewModel()
        {
            View = ExplorerViews.Starting;
            _items = new ObservableCollection<DeviceViewModelBase>();
            _itemsView = CollectionViewSource.GetDefaultView(_items);
            _itemsView.Filter = DefaultFilter;
            _itemsView.CurrentChanged += SelectedModuleChanged;
            // Every add or remove in _items re-evaluates View.
            _itemsView.CollectionChanged += (s, e) => RefreshView();
            // StartCommand reports it can run until _started is set when StartUp begins;
            // CanExecute is re-raised there.
            _startCommand = new DelegateCommand(async () => await StartUp(), () => !_started);
            // Turns on the first Wink entity of a ready device. A null argument, a device that is
            // not ready, or a device without a Wink does nothing.
            _locateCommand = new DelegateCommand<DeviceViewModelBase>((deviceVm) =>
            {
                if (deviceVm == null) { return; }
                if (deviceVm.Device.IsReady == false) return;
                var wink = deviceVm.Device.Layout.UncategorizedEntities.OfType<Wink>().FirstOrDefault();
                if (wink != null) wink.Value = true;
            });
            // Only sets the flag on the given output; nothing in this class clears it.
            _outputDspDropFocusedCommand = new DelegateCommand<OutputDspViewModel>(vm => { vm.IsDropFocused = true; });
        }

        [Import]
        public ShowVirtualDevicesFlyoutCommand ShowVirtualDevicesCommand { get; internal set; }


        public ICommand StartCommand => _startCommand;
        public ICommand LocateCommand => _locateCommand;
        public ICommand OutputDspDropFocusedCommand => _outputDspDropFocusedCommand;

        [Import]
        public SelectModuleInTuneViewCommand ShowInTuneViewCommand { get; set; }

        public ExplorerViews View
        {
            get => _view;
            private set => SetProperty(ref _view, value);
        }

        public ICollectionView Items => _itemsView;

        private async Task StartUp()
        {
            // _started is set and announced at once so the command is disabled while this run
            // awaits.
            if (_started) return;
            _started = true;
            _startCommand.RaiseCanExecuteChanged();
            View = ExplorerViews.Starting;

            // With no discovery services the explorer stays on the NoDiscoveryServicesFound screen
            // and subscribes to no module events.
            if (_deviceSupervisors.Availability == DiscoveryServiceAvailability.NoDiscoveryServices)
            {
                View = ExplorerViews.NoDiscoveryServicesFound;
                _started = true;
                return;
            }

            // Physical and virtual modules are loaded in parallel. Each group of modules sharing a
            // source device becomes one device entry, added on the UI thread as soon as it is
            // built, so the order of physical and virtual entries depends on timing.
            var t1 = Task.Factory.StartNew(() =>
            {
                var t = _modulesObserver.Physical.ActiveModules;
                var physical = t.GroupBy(i => i.SourceDevice).ToList();
                foreach (var group in physical)
                {
                    var device = new PhysicalDeviceViewModel(group.Key);
                    var presets = _devicePresetViewFact.CreateExport().Value;
                    presets.Init(group.Key);
                    device.BindPresets(presets);
                    foreach (var module in @group)
                    {
                        // DriveModuleViewModel is a non-shared part, so each CreateExport returns
                        // a new instance, which Init binds to this module.
                        var moduleViewModel = _driveModuleViewFact.CreateExport().Value;
                        moduleViewModel.Init(module);
                        device.Modules.Add(moduleViewModel);
                    }

                    SafeGuiInvoker.TryInvoke(() => _items.Add(device), true);
                }
            });
            var t2 = Task.Factory.StartNew(() =>
            {
                var t = _modulesObserver.Virtual.ActiveModules;
                var virt = t.GroupBy(i => i.SourceDevice).ToList();
                foreach (var group in virt)
                {
                    var device = new VirtualDeviceViewModel(group.Key);
                    var presets = _devicePresetViewFact.CreateExport().Value;
                    presets.Init(group.Key);
                    device.BindPresets(presets);
                    foreach (var module in @group)
                    {
                        var moduleViewModel = _driveModuleViewFact.CreateExport().Value;
                        moduleViewModel.Init(module);
                        device.Modules.Add(moduleViewModel);
                    }

                    SafeGuiInvoker.TryInvoke(() => _items.Add(device), true);
                }
            });
            // Module events are subscribed only after both initial loads have finished.
            await Task.WhenAll(t1, t2);
            // A new physical module joins its device's existing entry. If there is none, a
            // physical device entry with its presets view model is created for it.
            _modulesObserver.Physical.ModuleAdded += (s, e) => SafeGuiInvoker.TryInvoke(() =>
            {
                var deviceVm = _items.FirstOrDefault(i => i.Device == e.Module.SourceDevice);

                if (deviceVm == null)
                {
                    var physicalVm = new PhysicalDeviceViewModel(e.Module.SourceDevice);
                    var presets = _devicePresetViewFact.CreateExport().Value;
                    presets.Init(e.Module.SourceDevice);
                    physicalVm.BindPresets(presets);
                    var moduleViewModel = _driveModuleViewFact.CreateExport().Value;
                    moduleViewModel.Init(e.Module);
                    physicalVm.Modules.Add(moduleViewModel);
                    _items.Add(physicalVm);
                }
                else
                {
                    var moduleViewModel = _driveModuleViewFact.CreateExport().Value;
                    moduleViewModel.Init(e.Module);
                    deviceVm.Modules.Add(moduleViewModel);
                }
            }, true);
            _modulesObserver.Physical.ModuleRemoved += (s, e) => Application.Current?.Dispatcher?.Invoke(() =>
            {
                // A module whose device is not in _items is ignored.
                var deviceVm = _items.FirstOrDefault(i => i.Device == e.Module.SourceDevice);
                if (deviceVm == null) return;
                var toRemoveMi = deviceVm.Modules.FirstOrDefault(i => i.Equals(e.Module));
                if (toRemoveMi == null) return;
                deviceVm.Modules.Remove(toRemoveMi);

                // When a device has no modules left, the view's current item steps back one place
                // before the device is removed and disposed.
                if (deviceVm.Modules.Any()) return;
                _itemsView.MoveCurrentToPrevious();
                _items.Remove(deviceVm);
                (deviceVm as IDisposable)?.Dispose();
            });
            // Same add logic as for physical modules, but an unknown device gets a
            // VirtualDeviceViewModel.
            _modulesObserver.Virtual.ModuleAdded += (s, e) => Application.Current?.Dispatcher?.Invoke(() =>
            {
                var deviceVm = _items.FirstOrDefault(i => i.Device == e.Module.SourceDevice);
                if (deviceVm == null)
                {
                    var virtualVm = new VirtualDeviceViewModel(e.Module.SourceDevice);
                    var presets = _devicePresetViewFact.CreateExport().Value;
                    presets.Init(e.Module.SourceDevice);
                    virtualVm.BindPresets(presets);
                    var moduleViewModel = _driveModuleViewFact.CreateExport().Value;
                    moduleViewModel.Init(e.Module);
                    virtualVm.Modules.Add(moduleViewModel);
                    _items.Add(virtualVm);
                }
                else
                {
                    var moduleViewModel = _driveModuleViewFact.CreateExport().Value;
                    moduleViewModel.Init(e.Module);
                    deviceVm.Modules.Add(moduleViewModel);
                }
            });
            _modulesObserver.Virtual.ModuleRemoved += (s, e) => Application.Current?.Dispatcher?.Invoke(() =>
            {
                var deviceVm = _items.FirstOrDefault(i => i.Device == e.Module.SourceDevice);
                if (deviceVm == null) return;
                var toRemoveMi = deviceVm.Modules.FirstOrDefault(i => i.Equals(e.Module));
                if (toRemoveMi == null) return;
                var result = deviceVm.Modules.Remove(toRemoveMi);

                // The item was just found in the same list, so Remove is expected to succeed.
                Debug.Assert(result);
                if (deviceVm.Modules.Any()) return;
                _itemsView.MoveCurrentToPrevious();
                _items.Remove(deviceVm);
                (deviceVm as IDisposable)?.Dispose();
            });
            _itemsView.CurrentChanged += (s, e) =>
            {
                if (_itemsView.CurrentItem == null) { return; }

                var currentItem = (DeviceViewModelBase) _itemsView.CurrentItem;
            };
            // Waits three seconds on a pool thread, then refreshes View on the UI thread so late
            // devices are shown.
            var wait = Task.Factory.StartNew(() => Task.Delay(TimeSpan.FromSeconds(3)).Wait());
            await wait.ContinueWith(r => { RefreshView(); },
                TaskScheduler.FromCurrentSynchronizationContext());
            _started = true;
        }

        /// <summary>
        /// Picks the screen in priority order. Any item in the view shows devices; otherwise no
        /// physical or virtual devices gives NoDevicesFound; otherwise no active modules gives
        /// NoModulesConfigured. If devices and modules exist but the view is still empty, View
        /// keeps its previous value, such as Starting.
        /// </summary>
        private void RefreshView()
        {
            if (!_itemsView.IsEmpty)
                View = ExplorerViews.DevicesWithModulesConfigured;
            else if (!_deviceSupervisors.Physical.Devices.Any() && !_deviceSupervisors.Virtual.Devices.Any())
                View = ExplorerViews.NoDevicesFound;
            else if (!_modulesObserver.Physical.ActiveModules.Any() &&
                     !_modulesObserver.Virtual.ActiveModules.Any())
                View = ExplorerViews.NoModulesConfigured;
        }

        private void SelectedModuleChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Every item passes, so Items shows all of _items.
        /// </summary>
        private bool DefaultFilter(object item) => true;


        /// <summary>
        /// Only marks the instance as disposed; later calls return at once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
