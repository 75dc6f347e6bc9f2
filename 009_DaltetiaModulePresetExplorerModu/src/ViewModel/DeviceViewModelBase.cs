/*
 * Base view model for one device: it exposes the device's name, model and rack place, and holds
 * that device's module view models. It keeps each module's MEF export alongside the module, so
 * RemoveModule and Dispose release the module by disposing its export. It watches each module's
 * IsSelected and publishes the selection through the event aggregator, except while
 * ClearModuleSelection is running. Enumeration and CopyDriveModules work on a copy of the module
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;

using Prism.Events;
using Prism.Mvvm;

using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;


namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal abstract class DeviceViewModelBase : BindableBase, IEnumerable<DriveModuleViewModel>, IDisposable
    {
        private readonly IDevice _device;
        private readonly IEventAggregator _eventAggregator;
        private readonly DevName _deviceNameEntity;
        private readonly string _modelName;
        private readonly ObservableCollection<DriveModuleViewModel> _modules;
        private ICollectionView _modulesView;
        /// <summary>
        /// Holds one export for each entry in _modules, added and removed together with it.
        /// </summary>
        private readonly List<ExportLifetimeContext<DriveModuleViewModel>> _moduleExports = new List<ExportLifetimeContext<DriveModuleViewModel>>();
        private bool _isSelected;
        /// <summary>
        /// True only inside ClearModuleSelection, so the selection changes it makes publish no
        /// events.
        /// </summary>
        private bool _clearingModuleSelection;
        private bool _isDisposed;

        public virtual IDevice Device => _device;

        public string DeviceName
        {
            // Reads and writes go through the layout's DevName entity, so the view model keeps no
            // copy of the name.
            get => _deviceNameEntity.Value;
            set => _deviceNameEntity.Value = value;
        }

        public string ModelName => _modelName;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Null when the layout has no rack location.
        /// </summary>
        public string RackLocation => _device.Layout.RackLocation?.Value;

        public string RackPosition => _device.Layout.RackPosition?.Value;

        protected DeviceViewModelBase(IDevice device, IEventAggregator eventAggregator)
        {
            _device = device;
            _eventAggregator = eventAggregator;
            _deviceNameEntity = device.Layout.DeviceName;
            // A change to the name entity raises DeviceName on the UI dispatcher. Invoke waits
            // until that is done, and nothing is raised when there is no current Application.
            _deviceNameEntity.PropertyChanged +=
                (s, e) => { System.Windows.Application.Current?.Dispatcher?.Invoke
                    (() => RaisePropertyChanged(nameof(DeviceName))); };
            _modelName = _device.DeviceInfo.OemModelName;
            _modules = new ObservableCollection<DriveModuleViewModel>();
        }

        /// <summary>
        /// The view over the modules is made on first use, by the list that shows them.
        /// </summary>
        public ICollectionView Modules => _modulesView ?? (_modulesView = CollectionViewSource.GetDefaultView(_modules));

        /// <summary>
        /// The device keeps the export so that removing the module, or disposing the device,
        /// releases the module's view model.
        /// </summary>
        public void AddModule(ExportLifetimeContext<DriveModuleViewModel> module)
        {
            _moduleExports.Add(module);
            module.Value.PropertyChanged += Module_PropertyChanged;
            _modules.Add(module.Value);
        }

        public bool RemoveModule(DriveModuleViewModel module)
        {
            // Matches by reference, so only a module this device added can be removed; any other
            // module returns false.
            var export = _moduleExports.FirstOrDefault(i => ReferenceEquals(i.Value, module));
            if (export == null)
                return false;

            _moduleExports.Remove(export);
            // The module is unhooked and taken out of the list before its export is disposed.
            module.PropertyChanged -= Module_PropertyChanged;
            _modules.Remove(module);
            export.Dispose();
            return true;
        }

        /// <summary>
        /// Returns a copy, so callers can change module selection while they iterate over it.
        /// </summary>
        public List<DriveModuleViewModel> CopyDriveModules() => _modules.ToList();

        /// <summary>
        /// Deselects every module without publishing, since the caller publishes the selection
        /// that replaces it.
        /// </summary>
        public void ClearModuleSelection()
        {
            _clearingModuleSelection = true;
            try
            {
                // The finally block resets the flag even when a setter throws, so later selection
                // changes still publish.
                CopyDriveModules().ForEach(i => i.IsSelected = false);
            }
            finally
            {
                _clearingModuleSelection = false;
            }
        }

        /// <summary>
        /// A single selected module on this device is published as the one selection, which clears
        /// the modules of other devices; otherwise this device's selected modules are published
        /// as a multi-selection.
        /// </summary>
        private void Module_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_clearingModuleSelection || e.PropertyName != nameof(DriveModuleViewModel.IsSelected))
                return;

            // For example, selecting one module on its own publishes that module as the single
            // selection. Selecting a second one publishes both as a multi-selection. If a module
            // is deselected and one other stays selected, that single module is also published as
            // a multi-selection, because the sender is no longer selected.
            var selected = CopyDriveModules().Where(i => i.IsSelected).Select(i => i.Subject).ToList();
            if (selected.Count == 1 && ((DriveModuleViewModel)sender).IsSelected)
                _eventAggregator.GetEvent<DriveModulePresetExplorerSelectedEvent>().Publish(selected[0]);
            else
                _eventAggregator.GetEvent<MultiDriveModulePresetExplorerSelectedEvent>().Publish(selected);
        }

        /// <summary>
        /// Enumerates a snapshot, so the list can change during iteration.
        /// </summary>
        public IEnumerator<DriveModuleViewModel> GetEnumerator() => CopyDriveModules().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing.
            if (_isDisposed)
                return;

            if (disposing)
            {
                // Each module is unhooked before its export is disposed, so events raised during
                // disposal do not reach Module_PropertyChanged.
                _moduleExports.ForEach(i =>
                {
                    i.Value.PropertyChanged -= Module_PropertyChanged;
                    i.Dispose();
                });
                _moduleExports.Clear();
                _modules.Clear();
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
