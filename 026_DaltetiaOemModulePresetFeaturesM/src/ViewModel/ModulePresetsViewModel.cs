/*
 * Builds the pane's list of drive modules grouped by source device, with the groups ordered by
 * device name. Each module gets a DriveModuleViewModel created from the export factory. Each
 * device becomes one DeviceModulePresetsViewModel, appended to an observable collection under a
 * lock registered with WPF collection synchronization. The save command publishes a snapshot of
 * the groups, and Dispose disposes each group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.OemModulePreset.Features.Module.Events;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The configurator left pane: groups the loaded drive-module output scopes by
    /// source device and exposes them for save-to-repository.
    /// </summary>
    [Export(typeof(ModulePresetsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ModulePresetsViewModel : BindableBase, IDisposable
    {
        private readonly ExportFactory<DriveModuleViewModel> _driveModuleFactory;
        private readonly ObservableCollection<DeviceModulePresetsViewModel> _items;
        private readonly ICollectionView _itemsView;
        /// <summary>
        /// Shared with WPF through EnableCollectionSynchronization; every add to _items takes it.
        /// </summary>
        private readonly Object _itemsLock;
        private bool isDisposed;

        [ImportingConstructor]
        public ModulePresetsViewModel(IEventAggregator eventAggregator, ExportFactory<DriveModuleViewModel> driveModuleFactory)
        {
            _driveModuleFactory = driveModuleFactory;
            _items = new ObservableCollection<DeviceModulePresetsViewModel>();
            // The default view is shared with any other binding to the same collection.
            _itemsView = CollectionViewSource.GetDefaultView(_items);
            _itemsLock = new object();

            SaveToRepositoryCommand = new DelegateCommand(() =>
            {
                // ToList sends subscribers a copy, not the live collection.
                eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Publish(_items.ToList());
            });
        }

        public ICollectionView Modules => _itemsView;
        public ICommand SaveToRepositoryCommand { get; }

        /// <summary>
        /// Init does not clear _items, so a second call appends another full set of groups.
        /// </summary>
        internal void Init(IEnumerable<DriveModule> driveModules)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                // Registered on the GUI thread so that adds made by Init on another thread can
                // reach bound views under _itemsLock.
                BindingOperations.EnableCollectionSynchronization(_items, _itemsLock);
            }, true);

            // Example: modules from devices named "B", "A", "B" form two groups ordered A then B,
            // with the B group holding two modules.
            var groupedAndOrderedModules = driveModules.GroupBy(d => d.SourceDevice)
                .OrderBy(d => d.Key.Layout.DeviceName.Value);

            foreach (var modules in groupedAndOrderedModules)
            {
                var sourceDevice = modules.Key;
                // ToList makes each export exactly once; a deferred Select would create fresh,
                // un-Init'ed exports when enumerated again below.
                var exports = modules.Select(d => new { Module = d, VmLtc = _driveModuleFactory.CreateExport() })
                    .ToList();

                foreach (var entity in exports)
                {
                    entity.VmLtc.Value.Init(entity.Module);
                }

                var item = new DeviceModulePresetsViewModel();
                // Hands over the export lifetimes themselves, not only their values.
                item.Init(sourceDevice, exports.Select(d => d.VmLtc));
                lock (_itemsLock)
                {
                    _items.Add(item);
                }
            }
        }

        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Iterates a copy of the collection and calls DisposeOf on each group.
                    _items.ToList().ForEach(i => i.DisposeOf());
                }

                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
