namespace Daltetia.ModulePreset.Explorer.Module.DevicePresets
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Data;
    using GongSolutions.Wpf.DragDrop;
    using Host.Infrastructure;
    using IO;
    using Prism.Commands;
    using Prism.Mvvm;

    /// <summary>
    /// Represents a named preset slot on a device that can be
    /// dragged, dropped onto, locked and deleted.
    /// </summary>
    [DebuggerDisplay("{PresetName} Slot:{SlotNumber} Locked:{LockedFlag} [typeof(DevicePresetName)]")]
    public sealed partial class DevicePresetName : BindableBase, IDropTarget, IDragSource
    {
        /// <summary>
        /// The _preset builder
        /// </summary>
        private readonly IPresetBuilder _presetBuilder;

        /// <summary>
        /// The is checked
        /// </summary>
        private bool _isChecked;

        /// <summary>
        /// The _name
        /// </summary>
        private readonly ProgName _name;

        /// <summary>
        /// The _locked flag
        /// </summary>
        private readonly ProgFlags _lockedFlag;

        /// <summary>
        /// The _preset data
        /// </summary>
        private readonly ProgData _presetData;

        /// <summary>
        /// The _preset component name indices
        /// </summary>
        private readonly IEnumerable<PresetComponentNameIndex> _presetComponentNameIndices;

        /// <summary>
        /// The _index
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// The device
        /// </summary>
        private readonly object _device;

        /// <summary>
        /// The _delete presets command
        /// </summary>
        private readonly DelegateCommand _deletePresetsCommand;

        /// <summary>
        /// Any preset has been selected.
        /// </summary>
        internal bool AnyPresetHasBeenSelected;

        /// <summary>
        /// Gets the delete preset command.
        /// </summary>
        /// <value>
        /// The delete preset command.
        /// </value>
        public ICommand DeletePresetCommand => this._deletePresetsCommand;

        /// <summary>
        /// Occurs when [drag leave event].
        /// </summary>
        public event DragEventHandler DragLeaveEvent;

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty => string.IsNullOrWhiteSpace(this._name.Value);

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsChecked
        {
            get => this._isChecked;
            set
            {
                // "(Empty)" is what PresetName returns for a blank slot, so a blank slot can never
                // become checked.
                if (PresetName != "(Empty)")
                {
                    SetProperty(ref this._isChecked, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the preset.
        /// </summary>
        /// <value>
        /// The name of the preset.
        /// </value>
        public string PresetName
        {
            // Null characters are stripped before the blank test, so a name made only of padding
            // nulls reads as "(Empty)". When the name is not blank, the raw value is returned with
            // its nulls and padding.
            get => string.IsNullOrWhiteSpace(this._name.Value.Replace("\0", string.Empty)) ? "(Empty)" : this._name.Value;
            set
            {
                // The name always has a fixed width of 12: "Bass" becomes "Bass" plus eight
                // spaces, and a longer name is cut to its first 12 characters. A null value
                // throws.
                value = value.PadRight(12).Substring(0, 12);
                this._name.Value = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [locked flag].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [locked flag]; otherwise, <c>false</c>.
        /// </value>
        public bool LockedFlag
        {
            // Only a stored value of 1 counts as locked, so any other value reads as unlocked.
            get => this._lockedFlag.Value == 1;
            set
            {
                this._lockedFlag.Value = value ? 1 : 0;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the preset component name indices.
        /// </summary>
        /// <value>
        /// The preset component name indices.
        /// </value>
        public IEnumerable<PresetComponentNameIndex> PresetComponentNameIndices => this._presetComponentNameIndices;

        /// <summary>
        /// Gets the preset data.
        /// </summary>
        /// <returns>preset data.</returns>
        public ProgData GetPresetData()
        {
            return this._presetData;
        }
        
        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="data">The data.</param>
        public void SetPresetData(byte[] data)
        {
            this._presetData.Value = data;
        }

        /// <summary>
        /// Gets the slot number.
        /// </summary>
        /// <value>
        /// The slot number.
        /// </value>
        public int SlotNumber => this._index + 1;

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public object Device => this._device;

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePresetName"/> class.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <param name="presetBuilder">The preset builder.</param>
        public DevicePresetName(IDevicePreset preset, IPresetBuilder presetBuilder)
        {
            // Single() requires exactly one name, one flag item and one data item in the preset,
            // and throws otherwise.
            this._name = preset.Items.OfType<ProgName>().Single();
            this._lockedFlag = preset.Items.OfType<ProgFlags>().Single();
            this._presetData = preset.Items.OfType<ProgData>().Single();
            // OfType() returns a lazy query, so it reflects the preset items each time it is
            // enumerated.
            this._presetComponentNameIndices = preset.Items.OfType<PresetComponentNameIndex>();
            
            this._presetBuilder = presetBuilder;
            this._index = preset.Index;
            this._device = preset.Device;

            this.DragLeaveEvent += this.DragLeaveMethod;

            this._deletePresetsCommand = new DelegateCommand(() => this.Delete());
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        private void Delete()
        {
            // Locked slots are left untouched.
            if (this.LockedFlag)
            {
                // Cant delete a locked preset
                return;
            }

            // The slot is unchecked while the name is still set, because once the name is cleared
            // the IsChecked setter ignores changes.
            this.IsChecked = false;
            this.LockedFlag = false;
            this.SetPresetData(new byte[1]);
            // The empty name is padded to 12 spaces, so IsEmpty and PresetName then report the
            // slot as empty.
            this.PresetName = string.Empty;
            foreach (var component in this.PresetComponentNameIndices)
            {
                component.Value = 23;
            }
        }

        /// <summary>
        /// Drags the leave method.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        public void DragLeaveMethod(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Drags over.
        /// </summary>
        /// <param name="dropInfo">The drop information.</param>
        public void DragOver(IDropInfo dropInfo)
        {
            // Only preset drag data is accepted; anything else shows the no-drop cursor.
            dropInfo.Effects = DragDropEffects.None;
            if (dropInfo.Data is PresetDragDropDataObject)
            {
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Drops the specified drop information.
        /// </summary>
        /// <param name="dropInfo">The drop information.</param>
        public void Drop(IDropInfo dropInfo)
        {
            var dragDropData = dropInfo.Data as PresetDragDropDataObject;
            var targetDevice = (IDevice)this.Device;
            var presetNameSource = this;
            
            // A locked target slot ignores the drop before any build work starts.
            if (presetNameSource.LockedFlag)
            {
                // Cant drop on locked preset
                return;
            }

            if (dragDropData != null)
            {
                byte[] sourcePreset;
                    
                try
                {
                    sourcePreset = this._presetBuilder.Build(targetDevice, dragDropData);
                }
                catch (InvalidOperationException ex)
                {
                    // Only the builder's unsupported-DSP failure is turned into the domain
                    // exception; every other failure is rethrown unchanged.
                    if (ex.Message == Host.Infrastructure.Error.Exceptions.PresetDragDropException.UnsupportedDSPErrorMessage)
                    {
                        throw (new Host.Infrastructure.Error.Exceptions.PresetDragDropException());
                    }
                    else
                    {
                        throw;
                    }
                }

                // A library preset carries no component name values, so the slot keeps its own.
                var comments = new int[0];

                // The slot takes the dropped preset's name, as a drop onto the slot list does.
                presetNameSource.TrySetData(sourcePreset, dragDropData.Name, comments);
            }

        }

        /// <summary>
        /// Starts the drag.
        /// </summary>
        /// <param name="dragInfo">The drag information.</param>
        public void StartDrag(IDragInfo dragInfo)
        {
            if (!(dragInfo.SourceItem is DevicePresetName) )
            {
                return;
            }

            var multiPreset = dragInfo.DataObject as CanDragPreset;
            // During a multi-selection drag the slot is only marked as checked and no drag data is
            // set here.
            if ( multiPreset != null && multiPreset.MultiplePresetsSelected )
            {
                this.IsChecked = true;
            }
            else
            {
                var dragDropData = new DevicePresetDropDataObject();
                var presets = new[]
                {
                    new DeviceDragDropPreset
                    {
                        Name = PresetName,
                        LockedFlag = LockedFlag,
                        SlotNumber = this.SlotNumber,
                        PresetData = GetPresetData(),
                        PresetComponentNameIndices = PresetComponentNameIndices
                    }
                };
                dragDropData.Presets = presets;

                dragDropData.Device = (IDevice) this.Device;

                
                // IDataObject from dragInfo will be use on drag over and drop
                dragInfo.Data = dragDropData;
            }
        }

        /// <summary>
        /// Determines whether this instance [can start drag] the specified drag information.
        /// </summary>
        /// <param name="dragInfo">The drag information.</param>
        /// <returns><c>true</c> if this instance [can start drag] the specified drag information; otherwise, <c>false</c>.</returns>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            var nameSource = dragInfo.SourceItem as DevicePresetName;
            // The && binds before the ||, so either a non-empty preset slot or a multi-selection
            // marker allows the drag.
            if (nameSource != null && nameSource.PresetName != "(Empty)" || dragInfo.Data is CanDragPreset)
            {
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                return true;
            }

            dragInfo.Effects = DragDropEffects.None;
            return false;
        }

        /// <summary>
        /// Dropped method
        /// </summary>
        /// <param name="dropInfo">The dropInfo object.</param>
        public void Dropped(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// The Drag Drop Finish method
        /// </summary>
        /// <param name="operationResult">The operation result.</param>
        /// <param name="dragInfo">The drag information.</param>
        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }
        
        /// <summary>
        /// The Drag cancel method
        /// </summary>
        public void DragCancelled()
        {
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// The try catch occurred exception.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool TryCatchOccurredException(Exception exception)
        {
            return false;
        }
    }
}
