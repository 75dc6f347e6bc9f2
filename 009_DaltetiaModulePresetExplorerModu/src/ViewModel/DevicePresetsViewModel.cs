/*
 * Keeps one device's presets as a checkable list with a three-state select-all checkbox, and lets
 * presets be dragged out of it and dropped onto it. Init fills PresetNames from the device layout
 * and hooks each entry's PropertyChanged, so checking an entry updates SelectedDevicePresetNames
 * and CheckboxState through Item_PropertyChanged. The select-all commands set every entry at once
 * and unhook that handler while they write, so their own changes do not re-enter it. Drop checks
 * incoming presets against locked slots, repeated slot numbers and free space, and shows every
 * problem in one dialog. If there are none, it builds preset data into the numbered slots and then
 * into empty slots. Init must run first, because PresetNames and _device stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using GongSolutions.Wpf.DragDrop;

using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModulePreset.Explorer.Module.DevicePresets;
using Daltetia.Security;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(DevicePresetsViewModel))]
    public sealed class DevicePresetsViewModel : BindableBase, IDragSource, IDropTarget
    {
        private readonly ICommand _clickSelectAllCheckbox;
        private readonly ICommand _deSelectPresetNamesCommand;
        private readonly DelegateCommand _indeterminateSelectPresetNamesCommand;
        private readonly ICommand _selectPresetNamesCommand;

        /// <summary>
        /// Backing field for CheckboxState. The handlers below read it directly, so they see the
        /// state from before their own update.
        /// </summary>
        CheckboxState _checkboxState;
        IDevice _device;

#pragma warning disable 649
        /// <summary>
        /// Filled by MEF import after the constructor runs, so it can't be used in the constructor.
        /// Drop uses it for the violation dialog.
        /// </summary>
        [Import] private DialogProvider _dialogProvider;
        /// <summary>
        /// Each Init or Drop creates its own builder export and disposes it when the loop or
        /// placement ends.
        /// </summary>
        [Import] private ExportFactory<DevicePresets.IPresetBuilder> _presetBuilderExportFactory;
#pragma warning restore 649

        public DevicePresetsViewModel()
        {
            // Starts unchecked with an empty selection, which matches entries that are all
            // unchecked.
            CheckboxState = CheckboxState.Deselect;
            SelectedDevicePresetNames = new ObservableCollection<DevicePresetName>();
            _selectPresetNamesCommand = new DelegateCommand(
                () =>
                    {
                        SetIsSelectedProperty(true);
                        CheckboxState = CheckboxState.Select;
                    });
            _indeterminateSelectPresetNamesCommand = new DelegateCommand(
                () =>
                    {
                        // Indeterminate only makes sense for a partial selection; with none or all
                        // selected the cycle moves on to Select.
                        if (SelectedDevicePresetNames.Count == 0 || SelectedDevicePresetNames.Count == PresetNames.Count)
                        {
                            SetIsSelectedProperty(true);
                            CheckboxState = CheckboxState.Select;
                        }
                        else
                        {
                            SetIndeterminateIsSelectedProperty();
                            CheckboxState = CheckboxState.Indeterminate;
                        }
                    });
            _deSelectPresetNamesCommand = new DelegateCommand(
                () =>
                    {
                        SetIsSelectedProperty(false);
                        CheckboxState = CheckboxState.Deselect;
                    });
            // Each click moves the state on: Select goes to Deselect, Indeterminate goes to
            // Select, and Deselect runs the indeterminate command. That command goes straight to
            // Select when nothing or everything is selected. For example, clicking from Deselect
            // with 2 of 5 entries selected gives Indeterminate, and with 0 selected gives Select.
            _clickSelectAllCheckbox = new DelegateCommand(() =>
            {
                switch (CheckboxState)
                {
                    case CheckboxState.Select:
                        DeSelectPresetNamesCommand.Execute(null);
                        break;
                    case CheckboxState.Indeterminate:
                        SelectPresetNamesCommand.Execute(null);
                        break;
                    case CheckboxState.Deselect:
                        IndeterminateSelectPresetNamesCommand.Execute(null);
                        break;
                }
            });
        }

        public CheckboxState CheckboxState
        {
            get => _checkboxState;
            // SetProperty raises PropertyChanged only when the value differs, so the bound
            // checkbox updates once per real change.
            set => SetProperty(ref _checkboxState, value);
        }

        public ICommand ClickSelectAllCheckbox => _clickSelectAllCheckbox;

        public ICommand DeSelectPresetNamesCommand => _deSelectPresetNamesCommand;

        public ICommand IndeterminateSelectPresetNamesCommand => _indeterminateSelectPresetNamesCommand;

        /// <summary>
        /// Null until Init runs; Init replaces it with a new collection.
        /// </summary>
        public ObservableCollection<DevicePresetName> PresetNames { get; internal set; }

        public ObservableCollection<DevicePresetName> SelectedDevicePresetNames { get; internal set; }

        public ICommand SelectPresetNamesCommand => _selectPresetNamesCommand;

        #region drag and drop implementation

        /// <summary>
        /// The drag source item is this view model itself, so a drag starts only when at least one
        /// of its entries is checked. The CanDragPreset object is only a marker; StartDrag later
        /// replaces the data with the real payload.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            DevicePresetsViewModel item = dragInfo.SourceItem as DevicePresetsViewModel;
            if (item != null && item.PresetNames.Any(i => i.IsChecked))
            {
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                dragInfo.DataObject = new DevicePresets.CanDragPreset { MultiplePresetsSelected = true };
                return true;
            }
            else
            {
                dragInfo.Effects = DragDropEffects.None;
                return false;
            }
        }

        public void DragCancelled()
        {
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        /// <summary>
        /// Decides the drop effect from the type of the dragged data. Presets are accepted as Copy
        /// only when their authorisation account id equals the device's OEM brand id. Every branch
        /// sets NotHandled to false, so this method always handles the event itself.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            var data = dropInfo.Data;
            switch (data)
            {
                case PresetDragDropDataObject preset:

                    System.Console.WriteLine(
                        preset.Preset.InputChannel.Name +
                        " (Preset Account ID) " +
                        preset.Preset.Authorisation.AccountId +
                        " : " +
                        _device.DeviceInfo.OemBrandId +
                        " (DeviceID)");

                    var accountKey = preset.Preset.Authorisation;

                    // Single preset: for example, account id "A" over a device with brand id "A"
                    // gives Copy, and any other id gives None.
                    bool canDropSingle = _device != null && accountKey.AccountId == _device.DeviceInfo.OemBrandId;
                    dropInfo.Effects = canDropSingle
                        ? DragDropEffects.Copy
                        : DragDropEffects.None;
                    dropInfo.NotHandled = false;
                    break;

                // All returns true for an empty sequence, so an empty collection of presets still
                // gets Copy.
                case IEnumerable<PresetDragDropDataObject> many:
                    string brandId = _device.DeviceInfo.OemBrandId;
                    bool canDropMany =
                        _device != null && many.All(i => i.Preset.Authorisation.AccountId == brandId);

                    dropInfo.Effects = canDropMany
                        ? DragDropEffects.Copy
                        : DragDropEffects.None;
                    dropInfo.NotHandled = false;
                    break;

                default: // including the case when dropInfo.Data is null
                    dropInfo.Effects = DragDropEffects.None;
                    dropInfo.NotHandled = false;
                    break;
            }
        }

        /// <summary>
        /// Builds a new PresetNames collection and subscribes to CollectionChanged before adding,
        /// so each added entry gets its PropertyChanged handler hooked. All entries share one
        /// builder, whose export is disposed once the loop ends.
        /// </summary>
        internal void Init(IDevice device)
        {
            IReadOnlyList<IDevicePreset> devicePresets = device.Layout.Presets;

            PresetNames = new ObservableCollection<DevicePresetName>();
            PresetNames.CollectionChanged += PresetNames_CollectionChanged;

            using (var presetBuilderExport = _presetBuilderExportFactory.CreateExport())
            {
                foreach (var presetItem in devicePresets)
                {
                    PresetNames.Add(new DevicePresetName(presetItem, presetBuilderExport.Value));
                }
            }

            _device = device;
        }

        #region Multiple preset handling

        /// <summary>
        /// async void: the drag-drop library gets control back at the first await, and the dialog
        /// shows after that. An effect of None means DragOver refused the data, so nothing is done.
        /// </summary>
        public async void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Effects == DragDropEffects.None)
                return;

            var items = new List<PresetDragDropDataObject>();

            // A collection is tested before a single object. Data of any other type leaves items
            // empty, so the drop does nothing.
            switch (dropInfo.Data)
            {
                case IEnumerable<PresetDragDropDataObject> many:
                    items.AddRange(many);
                    break;

                case PresetDragDropDataObject justOne:
                    items.Add(justOne);
                    break;
            }

            if (items.Any())
            {
                var policyViolations = new List<string>();

                // Snapshot of the slots, so the checks below all look at the slots as they were
                // before any placement.
                var slots = PresetNames.ToList();

                var lockedSlots = slots
                    .Where(i => i.LockedFlag)
                    .ToList();

                var lockedSlotNumbers = lockedSlots
                    .Select(i => i.SlotNumber)
                    .ToList();

                // Presets numbered 1 or higher need that exact slot and unnumbered ones (0) take a
                // free slot. A negative number falls into neither list and that preset is ignored.
                List<PresetDragDropDataObject> requiredSlots = items
                    .Where(i => i.SlotNumber >= 1)
                    .ToList();

                List<PresetDragDropDataObject> unassignedSlots = items
                    .Where(i => i.SlotNumber == 0)
                    .ToList();

                //There's either read only slots to be overwritten or not enough free slots to accomodate unassigned presets
                List<DevicePresetName> unoccupiedSlots = slots
                    .Where(i => i.IsEmpty && requiredSlots.All(r => r.SlotNumber != i.SlotNumber))
                    .ToList();

                // Intersect returns distinct values, so a locked slot targeted twice is listed
                // once.
                List<int> occupiedLockedSlots = requiredSlots
                    .Select(i => i.SlotNumber)
                    .Intersect(lockedSlotNumbers)
                    .ToList();

                if (occupiedLockedSlots.Any())
                {
                    // At most 7 slot numbers are listed. For example, 9 locked hits list the first
                    // 7 and then ", ...".
                    string ellipses = occupiedLockedSlots.Count > 7
                        ? ", ..."
                        : string.Empty;
                    policyViolations.Add("Slot(s) [" + string.Join(", ", occupiedLockedSlots.Take(7)) + ellipses +
                                         "] are read only");
                }

                // Deferred query: it is enumerated again by Any, Count and Select below, each time
                // over requiredSlots.
                var duplicateSlots = requiredSlots.GroupBy(i => i.SlotNumber)
                    .Where(i => i.Count() > 1);

                if (duplicateSlots.Any())
                {
                    string ellipses = duplicateSlots.Count() > 7
                        ? ", ..."
                        : string.Empty;
                    policyViolations.Add("Duplicate Slot numbers  [" +
                                         string.Join(", ", duplicateSlots.Select(i => i.Key).Take(7)) + ellipses +
                                         "] not allowed");
                }

                // Free slots are counted before any placement, and a requested slot that is
                // currently empty does not count as free here. For example, 3 unnumbered presets and
                // 2 empty slots are rejected.
                if (unassignedSlots.Count > unoccupiedSlots.Count)
                {
                    policyViolations.Add("There are to few empty slots to place preset with no slot numbers");
                }

                // Any one problem stops the whole drop, so no slot is changed.
                if (policyViolations.Any())
                {
                    await _dialogProvider.ShowMessageAsync("Unable to apply presets",
                        string.Join(Environment.NewLine, policyViolations)).ConfigureAwait(true);

                    return;
                }

                //Place required slots -  above will have returned if they're locked or a duplicate exists
                var placeRequiredSlots = requiredSlots.Join(PresetNames,
                        r => r.SlotNumber,
                        p => p.SlotNumber,
                        (r, p) => new { Required = r, PresetName = p })
                    .ToList();

                // One builder export serves every placement in this drop and is disposed after
                // both loops.
                using (var presetBuilderExport = _presetBuilderExportFactory.CreateExport())
                {
                    placeRequiredSlots.ForEach(i =>
                    {
                        // The built data is set before the name, and the name is then taken from
                        // the dropped preset.
                        i.PresetName.SetPresetData(presetBuilderExport.Value.Build(_device, i.Required));
                        i.PresetName.PresetName = i.Required.Name;
                    });

                    //Place remaining items in a free slot
                    unassignedSlots.ForEach(unassignedSlot =>
                    {
                        // First cannot run out: the count check above ensured at least as many
                        // free slots as unnumbered presets.
                        var presetName = unoccupiedSlots.First();

                        // Removing the slot means the next unnumbered preset takes the next empty
                        // slot in PresetNames order.
                        unoccupiedSlots.Remove(presetName);

                        presetName.SetPresetData(presetBuilderExport.Value.Build(_device, unassignedSlot));
                        presetName.PresetName = unassignedSlot.Name;
                    });
                }
            }
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Builds the real drag payload from the checked entries together with the source device.
        /// Presets holds an unevaluated LINQ query, so the names and data are read when the drop
        /// target enumerates it, not now.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            var item = dragInfo.SourceItem as DevicePresetsViewModel;

            if (item != null)
            {
                if (dragInfo.Effects == DragDropEffects.None)
                {
                    return;
                }

                var selectedItems = new DevicePresetDropDataObject();
                var presets = item.PresetNames
                    .Where(devicePresetName => devicePresetName.IsChecked)
                    .Select(devicePresetName =>
                    {
                        return new DeviceDragDropPreset()
                        {
                            Name = devicePresetName.PresetName,
                            LockedFlag = devicePresetName.LockedFlag,
                            SlotNumber = devicePresetName.SlotNumber,
                            PresetData = devicePresetName.GetPresetData(),
                            PresetComponentNameIndices = devicePresetName.PresetComponentNameIndices
                        };
                    });
                selectedItems.Presets = presets;
                // Takes the device from the first entry; CanStartDrag allowed the drag only when
                // there is at least one entry.
                selectedItems.Device = (IDevice)item.PresetNames[0].Device;
                dragInfo.Data = selectedItems;
            }
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return false;
        }

        #endregion

        #endregion

        /// <summary>
        /// Keeps the selection and the checkbox state in step with a user check or uncheck. It runs
        /// for any property change of an entry, not only IsChecked. For example, with 4 entries all
        /// selected in Select state, unchecking one leaves the other 3 selected and the state
        /// Indeterminate.
        /// </summary>
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DevicePresetName item = sender as DevicePresetName;
            if (item == null) return;

            if (item.IsChecked)
            {
                if (_checkboxState != CheckboxState.Indeterminate)
                {
                    SelectedDevicePresetNames.Clear();
                }

                SelectedDevicePresetNames.Add(item);
                // Runs while _checkboxState still holds the old value; CheckboxState is updated on
                // the next line.
                SetIndeterminateIsSelectedProperty();
                CheckboxState = SelectedDevicePresetNames.Count == PresetNames.Count
                    ? CheckboxState.Select
                    : CheckboxState.Indeterminate;
            }
            else
            {
                if (_checkboxState == CheckboxState.Select)
                {
                    SelectedDevicePresetNames.Clear();
                    SelectedDevicePresetNames.AddRange(PresetNames);
                    SelectedDevicePresetNames.Remove(item);
                    CheckboxState = CheckboxState.Indeterminate;
                    SetIndeterminateIsSelectedProperty();
                }
                else
                {
                    SelectedDevicePresetNames.Remove(item);
                    // When the last selected entry is unchecked, the state returns to Deselect and
                    // every entry is reset.
                    if (SelectedDevicePresetNames.Count == 0)
                    {
                        CheckboxState = CheckboxState.Deselect;
                        SetIsSelectedProperty(false);
                    }
                }
            }
        }

        /// <summary>
        /// Hooks the item handler on entries added to PresetNames and unhooks it on removed ones,
        /// so each entry has exactly one subscription.
        /// </summary>
        private void PresetNames_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                    item.PropertyChanged += Item_PropertyChanged;
            }

            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                    item.PropertyChanged -= Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Checks every entry that is in SelectedDevicePresetNames and marks every entry as
        /// AnyPresetHasBeenSelected. It never unchecks an entry that is outside the selection. The
        /// handler is unhooked around each write so that setting IsChecked does not call
        /// Item_PropertyChanged again.
        /// </summary>
        private void SetIndeterminateIsSelectedProperty()
        {
            if (_checkboxState == CheckboxState.Select)
            {
                SetIsSelectedProperty(false);
            }

            foreach (DevicePresetName item in PresetNames)
            {
                item.PropertyChanged -= Item_PropertyChanged;
                if (SelectedDevicePresetNames.Contains(item))
                {
                    item.IsChecked = true;
                }

                item.AnyPresetHasBeenSelected = true;
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Sets every entry to the same checked value, with the handler unhooked so the writes do
        /// not re-enter it. The selection is cleared and refilled on every pass of the loop, so the
        /// end result is all entries when selecting and none when deselecting.
        /// </summary>
        private void SetIsSelectedProperty(bool isSelected)
        {
            foreach (DevicePresetName item in PresetNames)
            {
                item.PropertyChanged -= Item_PropertyChanged;
                item.IsChecked = isSelected;
                item.AnyPresetHasBeenSelected = isSelected;
                SelectedDevicePresetNames.Clear();
                if (isSelected)
                {
                    SelectedDevicePresetNames.AddRange(PresetNames);
                }

                item.PropertyChanged += Item_PropertyChanged;
            }
        }
    }
}
