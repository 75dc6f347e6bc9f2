/*
 * Wraps one device preset for binding by pulling its single name, flags and data items out of the
 * preset's item list and exposing them as properties. Changes on those items are turned into
 * property notifications, and a data change pulses PresetAppliedTrigger. Delete resets an unlocked
 * preset to a blank state by writing a blank name, one zero byte of data and 23 in each component
 * index.
 */
using System;
using Prism.Mvvm;
using Daltetia.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using CountlyAnalytics;
using Prism.Commands;
using Daltetia.Host.Infrastructure;

namespace Daltetia.OemModulePreset.Features.Module.DevicePresets
{
    [DebuggerDisplay("{PresetName} Slot:{SlotNumber} Locked:{LockedFlag} [typeof(DevicePresetName)]")]
    internal sealed class DevicePresetName : BindableBase
    {
        private bool _isChecked;
        private readonly ProgName _name;
        private readonly ProgFlags _lockedFlag;
        private readonly ProgData _presetData;
        private readonly IEnumerable<PresetComponentNameIndex> _presetComponentNameIndices;
        private int _index;
        private readonly DelegateCommand _deletePresetsCommand;
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        internal bool AnyPresetHasBeenSelected;
        private AutoResetPulsedProperty _presetAppliedTrigger = new AutoResetPulsedProperty();

        public ICommand DeletePresetCommand { get { return _deletePresetsCommand; } }

        /// <summary>
        /// True only for a null, empty or whitespace name, without stripping NUL characters as
        /// PresetName does.
        /// </summary>
        public bool IsEmpty { get { return String.IsNullOrWhiteSpace(_name.Value); } }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                //The dummy "EMPTY" preset entry should not be selectable for copying etc. It should be in effect a "Parking space" 
                //for delected items in one of the Device Memory lists.
                if (this.PresetName != "(Empty)")
                {
                    // The existing check means Delete must clear IsChecked before it blanks the
                    // name, because once the name shows "(Empty)" this setter ignores every value.
                    SetProperty(ref _isChecked, value);
                }
            }
        }
        public string BorderColor
        {
            get { return "Gray"; }
        }

        public string PresetName
        {
            // A name made only of NUL characters or spaces, such as "\0\0\0", displays as
            // "(Empty)", while a real name is returned with any trailing padding or NULs left in.
            get { return String.IsNullOrWhiteSpace(_name.Value?.Replace("\0", string.Empty)) ? "(Empty)" : _name.Value; }
            set
            {
                // Forces exactly 12 characters: "Bass" becomes "Bass" plus 8 spaces, and a
                // 15-character name keeps its first 12. A null value throws here.
                value = value.PadRight(12).Substring(0, 12);
                _name.Value = value;
                RaisePropertyChanged();
            }
        }

        public bool LockedFlag
        {
            // Any stored value other than 1 reads as unlocked.
            get { return _lockedFlag.Value == 1; }
            set { _lockedFlag.Value = value ? 1 : 0; RaisePropertyChanged(nameof(LockedFlag)); }
        }

        public IEnumerable<PresetComponentNameIndex> PresetComponentNameIndices { get { return _presetComponentNameIndices; } }

        /// <summary>
        /// Returns the data for this preset.
        /// </summary>
        public ProgData GetPresetData()
        {
            return _presetData;
        }

        /// <summary>
        /// Sets preset data to the data provided, given the byte[] controlling this command.
        /// </summary>
        public void SetPresetData(byte[] data)
        {
            _presetData.Value = data;
        }

        internal void SetComponentNameIndexes(IEnumerable<int> componentNameIndices)
        {
            //The size of this preset could be different than for all other size tunings due to size changes.
            var min = System.Math.Min(_presetComponentNameIndices.Count(), componentNameIndices.Count());

            for (var i = 0; i < min; i++)
            {
                _presetComponentNameIndices.ElementAt(i).Value = componentNameIndices.ElementAt(i);
            }
        }

        /// <summary>
        /// Converts the preset's zero-based index to a one-based slot, so index 0 shows as slot 1.
        /// </summary>
        public int SlotNumber { get { return _index + 1; } }

        public object Device { get; }

        public AutoResetPulsedProperty PresetAppliedTrigger
        {
            get { return _presetAppliedTrigger; }
        }

        public DevicePresetName(IDevicePreset preset)
        {
            // Single throws if the preset holds no ProgName item or more than one, and the same
            // holds for the flags and data items below.
            _name = preset.Items.OfType<ProgName>().Single();
            _lockedFlag = preset.Items.OfType<ProgFlags>().Single();
            _presetData = preset.Items.OfType<ProgData>().Single();
            _name.PropertyChanged += ((sender, args) => RaisePropertyChanged(nameof(PresetName)));
            // A data change does not raise a property notification. It only pulses the trigger, so
            // views that watch PresetApplied react to SetPresetData and Delete.
            _presetData.PropertyChanged += (sender, args) => PresetAppliedTrigger.Trigger();
            _lockedFlag.PropertyChanged += (sender, args) => RaisePropertyChanged(nameof(LockedFlag));
            _presetComponentNameIndices = preset.Items.OfType<PresetComponentNameIndex>();
            _index = preset.Index;
            Device = preset.Device;
            _deletePresetsCommand = new DelegateCommand(() => Delete());
        }

        private void Delete()
        {
            // Locked presets are left untouched. The steps below run in order: uncheck first, then
            // clear the data, and blank the name last.
            if (LockedFlag == false)
            {
                IsChecked = false;
                LockedFlag = false;
                SetPresetData(new byte[1]);
                // The empty string is padded to 12 spaces, which PresetName then reports as
                // "(Empty)".
                PresetName = string.Empty;
                foreach (var presetComponentNameIndex in PresetComponentNameIndices)
                {
                    // Every component index gets the same value, 23.
                    presetComponentNameIndex.Value = 23;
                }
            }
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            // Logs the exception and always reports it as handled.
            CrashLogger.LogException(exception);
            return true;
        }
    }
}
