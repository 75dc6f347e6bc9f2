/*
 * Builds one DeviceModulePresetsViewModel per source device from a set of drive modules and
 * exposes them through the default collection view. Init groups the modules by device and orders
 * the groups by device name. It then creates and initializes a DriveModuleViewModel export for
 * each module before handing the lifetimes to the device view model. SaveToRepositoryCommand
 * publishes a snapshot of the device list as a ShowModulePresetsToRepositoryEvent, and Dispose
 * calls DisposeOf on each device view model.
 */
using System;
using System.Collections;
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
using Daltetia.IO;
using Daltetia.Host.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Events;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
  /// <summary>
  /// Exported as NonShared, so each MEF import gets a new instance.
  /// </summary>
  [Export(typeof(ModulePresetsViewModel))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class ModulePresetsViewModel : BindableBase, IDisposable
  {
    private readonly ObservableCollection<DeviceModulePresetsViewModel> _items = new ObservableCollection<DeviceModulePresetsViewModel>();
    private readonly ICollectionView _itemsView;
    private readonly object _itemsLock = new object();
    private readonly ExportFactory<DriveModuleViewModel> _driveModuleViewModelFactory;
    private bool isDisposed;

    [ImportingConstructor]
    public ModulePresetsViewModel(
      IEventAggregator eventAggregator,
      Host.Infrastructure.Providers.ComponentNameResolverProvider componentNameResolverProvider,
      ExportFactory<DriveModuleViewModel> driveModuleViewModelFactory)
    {
      this._itemsView = CollectionViewSource.GetDefaultView(this._items);
      this._driveModuleViewModelFactory = driveModuleViewModelFactory;
      this.SaveToRepositoryCommand = new DelegateCommand(() => eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Publish(this._items.ToList<DeviceModulePresetsViewModel>()));
    }

    public ICommand SaveToRepositoryCommand { get; }

    public ICollectionView Modules => this._itemsView;

    internal void Init(IEnumerable<Host.Infrastructure.DriveModule> driveModules)
    {
      // Registers _itemsLock with WPF for the items collection before any device is added, so
      // bindings read it under the same lock used for Add below.
      SafeGuiInvoker.TryInvoke(() => BindingOperations.EnableCollectionSynchronization(this._items, this._itemsLock), true);
      // Groups are ordered by device name: devices named B and A give A's group first.
      IOrderedEnumerable<IGrouping<IDevice, Host.Infrastructure.DriveModule>> source = driveModules.GroupBy<Host.Infrastructure.DriveModule, IDevice>(d => d.SourceDevice).OrderBy<IGrouping<IDevice, Host.Infrastructure.DriveModule>, string>(d => d.Key.Layout.DeviceName.Value);
      foreach (IGrouping<IDevice, Host.Infrastructure.DriveModule> grouping in source)
      {
        IDevice key = grouping.Key;
        // ToList makes CreateExport run once per module. The later Select over this list then
        // reuses the same initialized exports instead of creating new, uninitialized ones.
        var driveModulesWithContext = grouping.Select(d => new
        {
          Module = d,
          VmLtc = this._driveModuleViewModelFactory.CreateExport()
        }).ToList();
        foreach (var ltcWithDrivemodule in driveModulesWithContext)
          ltcWithDrivemodule.VmLtc.Value.Init(ltcWithDrivemodule.Module);
        DeviceModulePresetsViewModel modulePresetsViewModel = new DeviceModulePresetsViewModel();
        modulePresetsViewModel.Init(key, driveModulesWithContext.Select(d => d.VmLtc));
        lock (this._itemsLock)
          this._items.Add(modulePresetsViewModel);
      }
    }

    /// <summary>
    /// Disposes from a copy of the items list; the flag makes later calls do nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!this.isDisposed)
      {
        if (disposing)
          this._items.ToList<DeviceModulePresetsViewModel>().ForEach(i => i.DisposeOf());
        this.isDisposed = true;
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
