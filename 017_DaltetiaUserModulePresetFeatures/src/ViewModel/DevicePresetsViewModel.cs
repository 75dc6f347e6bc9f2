/*
 * Backs the preset list of one device with a three-state select-all checkbox. Init fills
 * PresetNames from the device's presets and subscribes to their property changes through
 * PresetNames_CollectionChanged. Each item change then goes to Item_PropertyChanged, which updates
 * SelectedDevicePresetNames and CheckboxState. The bulk setters detach that handler from an item
 * while they change it, so their own writes do not come back as item changes. Both collections are
 * created through SafeGuiInvoker and registered for binding synchronization with their own lock
 * objects, and Init must run before the device-based properties are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CountlyAnalytics;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.DevicePresets;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
  internal sealed class DevicePresetsViewModel : BindableBase, IDisposable
  {
    private readonly ICommand _clickSelectAllCheckbox;
    private readonly ICommand _deSelectPresetNamesCommand;
    private readonly DelegateCommand _indeterminateSelectPresetNamesCommand;
    private readonly ICommand _selectPresetNamesCommand;
    /// <summary>
    /// Every item that Item_PropertyChanged was attached to by the collection handler, kept so
    /// Dispose can detach them all.
    /// </summary>
    private readonly List<INotifyPropertyChanged> _nameSubcriptions;
    private CheckboxState _checkboxState;
    private IDevice _device;
    private bool _isExpanded;
    private bool _isDisposed;
    private readonly object _selectedDeviceLock = new object();
    private readonly object _presetNamesLock = new object();

    public DevicePresetsViewModel()
    {
      this._nameSubcriptions = new List<INotifyPropertyChanged>();
      this.CheckboxState = CheckboxState.Normal;
      // The collection is registered with _selectedDeviceLock, so WPF bindings take that lock when
      // they read it from other threads.
      SafeGuiInvoker.TryInvoke(() =>
      {
        this.SelectedDevicePresetNames = new ObservableCollection<DevicePresetName>();
        BindingOperations.EnableCollectionSynchronization(this.SelectedDevicePresetNames, this._selectedDeviceLock);
      }, true);
      this._selectPresetNamesCommand = new DelegateCommand(() =>
      {
        this.SetIsSelectedProperty(true);
        this.CheckboxState = CheckboxState.Checked;
      });
      this._indeterminateSelectPresetNamesCommand = new DelegateCommand(() =>
      {
        lock (this._selectedDeviceLock)
        {
          // With nothing selected, or everything selected, there is no partial selection to show,
          // so the cycle moves on to Checked.
          if (this.SelectedDevicePresetNames.Count == 0 || this.SelectedDevicePresetNames.Count == this.PresetNames.Count)
          {
            this.SetIsSelectedProperty(true);
            this.CheckboxState = CheckboxState.Checked;
            return;
          }
        }
        // Otherwise the existing partial selection is written back onto the item checkboxes and
        // the box shows the mixed state.
        this.SetIndeterminateIsSelectedProperty();
        this.CheckboxState = CheckboxState.Indeterminate;
      });
      this._deSelectPresetNamesCommand = new DelegateCommand(() =>
      {
        this.SetIsSelectedProperty(false);
        this.CheckboxState = CheckboxState.Normal;
      });
      // Cycles the select-all box. Checked goes to Normal with everything cleared, and
      // Indeterminate goes to Checked with everything selected. Normal runs the indeterminate
      // command, which restores a partial selection, or checks everything when none or all are
      // selected.
      this._clickSelectAllCheckbox = new DelegateCommand(() =>
      {
        switch (this.CheckboxState)
        {
          case CheckboxState.Checked:
            this.DeSelectPresetNamesCommand.Execute(null);
            break;
          case CheckboxState.Indeterminate:
            this.SelectPresetNamesCommand.Execute(null);
            break;
          case CheckboxState.Normal:
            this.IndeterminateSelectPresetNamesCommand.Execute(null);
            break;
        }
      });
    }

    /// <summary>
    /// Runs only if Dispose was not called, since Dispose suppresses finalization; it detaches the
    /// collection and device-name handlers.
    /// </summary>
    ~DevicePresetsViewModel()
    {
      if (this.PresetNames != null)
        this.PresetNames.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.PresetNames_CollectionChanged);
      this.UnsubscribeDeviceNameListener();
    }

    /// <summary>
    /// Called before a new device is stored, so Init on a reused instance leaves no handler on the
    /// earlier device's name.
    /// </summary>
    private void UnsubscribeDeviceNameListener()
    {
      if (this._device == null)
        return;
      this._device.Layout.DeviceName.PropertyChanged -= new PropertyChangedEventHandler(this.DeviceNameChanged);
    }

    public CheckboxState CheckboxState
    {
      get => this._checkboxState;
      set => this.SetProperty<CheckboxState>(ref this._checkboxState, value, nameof (CheckboxState));
    }

    /// <summary>
    /// Dereferences _device, so this and DeviceName throw before Init has stored a device.
    /// </summary>
    public string ModelName => this._device.DeviceInfo.OemModelName;

    public string DeviceName => this._device.Layout.DeviceName.Value;

    public bool IsExpanded
    {
      get => this._isExpanded;
      set => this.SetProperty<bool>(ref this._isExpanded, value, nameof (IsExpanded));
    }

    /// <summary>
    /// A null device is not an IVirtualDevice, so before Init these icon properties return the
    /// non-virtual values.
    /// </summary>
    public string DeviceKindIcon => this._device is IVirtualDevice ? "Hubot" : "Location";

    public string DeviceKindIconColor => this._device is IVirtualDevice ? "Yellow" : "LightGreen";

    public string DeviceServerIcon => this._device is IVirtualDevice ? "Box" : "Server";

    public bool IsUnavailable => false;

    public ICommand ClickSelectAllCheckbox => this._clickSelectAllCheckbox;

    public ICommand DeSelectPresetNamesCommand => this._deSelectPresetNamesCommand;

    public ICommand IndeterminateSelectPresetNamesCommand => this._indeterminateSelectPresetNamesCommand;

    public ObservableCollection<DevicePresetName> PresetNames { get; internal set; }

    public ObservableCollection<DevicePresetName> SelectedDevicePresetNames { get; internal set; }

    public ICommand SelectPresetNamesCommand => this._selectPresetNamesCommand;

    /// <summary>
    /// A new command is built on each read. It takes the first Wink among the device's
    /// uncategorized entities and sets its Value to true and then back to false; with no device or
    /// no Wink it does nothing.
    /// </summary>
    public ICommand LocateCommand => new DelegateCommand(() =>
    {
      if (this._device == null)
        return;
      Wink wink = this._device.Layout.UncategorizedEntities.OfType<Wink>().FirstOrDefault<Wink>();
      if (wink == null)
        return;
      wink.Value = true;
      wink.Value = false;
    });

    public IDevice Device => this._device;

    /// <summary>
    /// Logs the exception with CrashLogger and always reports it as handled by returning true.
    /// </summary>
    public bool TryCatchOccurredException(Exception exception)
    {
      CrashLogger.LogException(exception);
      return true;
    }

    internal void Init(IDevice device, bool isExpanded)
    {
      IReadOnlyList<IDevicePreset> presets = device.Layout.Presets;
      // Assigned to the field directly, so no IsExpanded change notification is raised.
      this._isExpanded = isExpanded;
      SafeGuiInvoker.TryInvoke(() =>
      {
        this.PresetNames = new ObservableCollection<DevicePresetName>();
        BindingOperations.EnableCollectionSynchronization(this.PresetNames, this._presetNamesLock);
      }, true);
      // Subscribed before any item is added, so the handler attaches Item_PropertyChanged to every
      // preset added below.
      this.PresetNames.CollectionChanged += new NotifyCollectionChangedEventHandler(this.PresetNames_CollectionChanged);
      // Orders by index modulo 10, then by index. With 12 presets the order is 0, 10, 1, 11, 2, 3,
      // and so on up to 9, so presets ten apart end up next to each other.
      var source = presets.Select((d, i) => new
      {
        preset = d,
        index = i,
        row = i % 10
      }).OrderBy(d => d.row).ThenBy(d => d.index).Select(d => d.preset);
      foreach (IDevicePreset preset in source)
        this.PresetNames.Add(new DevicePresetName(preset));
      this.UnsubscribeDeviceNameListener();
      this._device = device;
      this._device.Layout.DeviceName.PropertyChanged += new PropertyChangedEventHandler(this.DeviceNameChanged);
    }

    private void DeviceNameChanged(object sender, PropertyChangedEventArgs e)
    {
      // The DeviceName notification is raised on the application dispatcher's thread; when there
      // is no current Application or dispatcher, nothing is raised.
      Application.Current?.Dispatcher?.Invoke(() => this.RaisePropertyChanged(nameof (DeviceName)));
    }

    /// <summary>
    /// Reacts to any property change of a preset item, not just IsChecked, and keeps the selection
    /// and select-all state in step with it. With 5 presets in Normal, checking one clears the
    /// selection, adds that one and sets Indeterminate (1 of 5); checking a second while
    /// Indeterminate adds it (2 of 5).
    /// </summary>
    private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!(sender is DevicePresetName devicePresetName))
        return;
      if (devicePresetName.IsChecked)
      {
        int count = this.PresetNamesCopy().Count;
        lock (this._selectedDeviceLock)
        {
          // Outside Indeterminate, the selection restarts with just this item.
          if (this._checkboxState != CheckboxState.Indeterminate)
            this.SelectedDevicePresetNames.Clear();
          this.SelectedDevicePresetNames.Add(devicePresetName);
          // Reaching the full preset count turns the state to Checked, for example when the fifth
          // of 5 presets is checked.
          this.CheckboxState = this.SelectedDevicePresetNames.Count == count ? CheckboxState.Checked : CheckboxState.Indeterminate;
        }
        this.SetIndeterminateIsSelectedProperty();
      }
      else if (this._checkboxState == CheckboxState.Checked)
      {
        // Unchecking one item while all are selected keeps all the others: with 5 presets, the
        // selection becomes the other 4 and the state becomes Indeterminate.
        List<DevicePresetName> list = this.PresetNamesCopy();
        lock (this._selectedDeviceLock)
        {
          this.SelectedDevicePresetNames.Clear();
          this.SelectedDevicePresetNames.AddRange(list);
          this.SelectedDevicePresetNames.Remove(devicePresetName);
        }
        this.CheckboxState = CheckboxState.Indeterminate;
        this.SetIndeterminateIsSelectedProperty();
      }
      else
      {
        // Plain removal. Only when the last selected item goes does the state drop to Normal and
        // every item get cleared.
        lock (this._selectedDeviceLock)
        {
          this.SelectedDevicePresetNames.Remove(devicePresetName);
          if (this.SelectedDevicePresetNames.Count != 0)
            return;
          this.CheckboxState = CheckboxState.Normal;
          this.SetIsSelectedProperty(false);
        }
      }
    }

    /// <summary>
    /// Records each added item and attaches Item_PropertyChanged to it; removed items are dropped
    /// from the record and detached.
    /// </summary>
    private void PresetNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        foreach (object newItem in e.NewItems)
        {
          INotifyPropertyChanged elem = (INotifyPropertyChanged) newItem;
          this._nameSubcriptions.Add(elem);
          elem.PropertyChanged += new PropertyChangedEventHandler(this.Item_PropertyChanged);
        }
      }
      if (e.OldItems == null)
        return;
      foreach (object oldItem in e.OldItems)
      {
        INotifyPropertyChanged notifyPropertyChanged = (INotifyPropertyChanged) oldItem;
        if (this._nameSubcriptions.Contains(notifyPropertyChanged))
          this._nameSubcriptions.Remove(notifyPropertyChanged);
        notifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(this.Item_PropertyChanged);
      }
    }

    /// <summary>
    /// Writes the current selection onto the item checkboxes and marks every item with
    /// AnyPresetHasBeenSelected. The selection is copied to a set first, so clearing it inside
    /// SetIsSelectedProperty does not lose it.
    /// </summary>
    private void SetIndeterminateIsSelectedProperty()
    {
      // In Checked, all presets are cleared first and the selection is then restored. The loop
      // below then re-checks only those in the selection.
      HashSet<DevicePresetName> devicePresetNameSet;
      lock (this._selectedDeviceLock)
        devicePresetNameSet = new HashSet<DevicePresetName>(this.SelectedDevicePresetNames);
      if (this._checkboxState == CheckboxState.Checked)
      {
        this.SetIsSelectedProperty(false);
        lock (this._selectedDeviceLock)
          this.SelectedDevicePresetNames.AddRange(devicePresetNameSet);
      }
      foreach (DevicePresetName presetName in this.PresetNamesCopy())
      {
        // The handler is detached while the item is written, so these writes do not re-enter
        // Item_PropertyChanged and change the selection again.
        presetName.PropertyChanged -= new PropertyChangedEventHandler(this.Item_PropertyChanged);
        if (devicePresetNameSet.Contains(presetName))
          presetName.IsChecked = true;
        presetName.AnyPresetHasBeenSelected = true;
        presetName.PropertyChanged += new PropertyChangedEventHandler(this.Item_PropertyChanged);
      }
    }

    /// <summary>
    /// Returns a list copy of PresetNames taken under _presetNamesLock, so the loops here run over
    /// a fixed snapshot.
    /// </summary>
    private List<DevicePresetName> PresetNamesCopy()
    {
      lock (this._presetNamesLock)
        return this.PresetNames.ToList<DevicePresetName>();
    }

    /// <summary>
    /// Sets IsChecked and AnyPresetHasBeenSelected on every item to the given value and makes the
    /// selection either all items or none, with the item handler detached around each write.
    /// </summary>
    private void SetIsSelectedProperty(bool isSelected)
    {
      List<DevicePresetName> list = this.PresetNamesCopy();
      foreach (DevicePresetName devicePresetName in list)
      {
        INotifyPropertyChanged notifyPropertyChanged = devicePresetName;
        notifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(this.Item_PropertyChanged);
        devicePresetName.IsChecked = isSelected;
        devicePresetName.AnyPresetHasBeenSelected = isSelected;
        // The selection is rebuilt on each pass of the loop. After the last pass it holds every
        // item when isSelected is true and nothing otherwise.
        lock (this._selectedDeviceLock)
        {
          this.SelectedDevicePresetNames.Clear();
          if (isSelected)
            this.SelectedDevicePresetNames.AddRange(list);
        }
        notifyPropertyChanged.PropertyChanged += new PropertyChangedEventHandler(this.Item_PropertyChanged);
      }
    }

    /// <summary>
    /// Detaches the collection, device-name and per-item handlers; the flag makes repeat calls do
    /// nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!this._isDisposed)
      {
        if (disposing)
        {
          if (this.PresetNames != null)
            this.PresetNames.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.PresetNames_CollectionChanged);
          if (this._device != null)
            this._device.Layout.DeviceName.PropertyChanged -= new PropertyChangedEventHandler(this.DeviceNameChanged);
          this._nameSubcriptions.ForEach(i => i.PropertyChanged -= new PropertyChangedEventHandler(this.Item_PropertyChanged));
        }
        this._isDisposed = true;
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
