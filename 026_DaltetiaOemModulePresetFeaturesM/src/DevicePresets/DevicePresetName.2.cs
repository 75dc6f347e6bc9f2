/*
 * Wraps one device preset slot for binding. The constructor takes the single name, flags and data
 * items from the preset and relays their change events, so the properties follow the items.
 * Changes to the data item pulse PresetAppliedTrigger instead of raising a property change. Delete
 * resets an unlocked slot to a blank name, one-byte data and component index 23.
 */
using CountlyAnalytics;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace Daltetia.OemModulePreset.Features.Module.DevicePresets
{
    [DebuggerDisplay("{PresetName} Slot:{SlotNumber} Locked:{LockedFlag} [typeof(DevicePresetName)]")]
    internal sealed class DevicePresetName : BindableBase
    {
        private bool _isChecked;
        private readonly ProgName _name;
        private readonly ProgFlags _lockedFlag;
        private readonly ProgData _presetData;
        private readonly System.Collections.Generic.IEnumerable<PresetComponentNameIndex> _presetComponentNameIndices;
        private int _index;
        private readonly DelegateCommand _deletePresetsCommand;
        public ICommand DeletePresetCommand => _deletePresetsCommand;
        internal bool AnyPresetHasBeenSelected;
        public bool IsEmpty => string.IsNullOrWhiteSpace(_name.Value);
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Slots whose name reads as "(Empty)" cannot be checked, so the setter silently
                // ignores changes there.
                if (PresetName != "(Empty)")
                    SetProperty(ref _isChecked, value);
            }
        }
        public string BorderColor => "Gray";
        public string PresetName
        {
            // NUL characters are removed only for the blank test; a non-blank name is returned as
            // stored, padding included.
            get => string.IsNullOrWhiteSpace(_name.Value?.Replace("\0", string.Empty)) ? "(Empty)" : _name.Value;
            set
            {
                // Forces a 12-character field: "Bass" gains 8 trailing spaces, and a 15-character
                // name keeps its first 12. A null value throws.
                value = value.PadRight(12).Substring(0, 12);
                _name.Value = value;
                RaisePropertyChanged(nameof(PresetName));
            }
        }
        public bool LockedFlag
        {
            get => _lockedFlag.Value == 1;
            set
            {
                _lockedFlag.Value = value ? 1 : 0;
                RaisePropertyChanged(nameof(LockedFlag));
            }
        }
        public System.Collections.Generic.IEnumerable<PresetComponentNameIndex> PresetComponentNameIndices => _presetComponentNameIndices;

        public ProgData GetPresetData() => _presetData;

        public void SetPresetData(byte[] data) => _presetData.Value = data;

        internal void SetComponentNameIndexes(System.Collections.Generic.IEnumerable<int> componentNameIndices)
        {
            // Writes pairwise up to the shorter sequence, so 4 items and 6 indices update 4 items
            // and drop the last 2 indices.
            var count = Math.Min(_presetComponentNameIndices.Count(), componentNameIndices.Count());
            for (var i = 0; i < count; i++)
                _presetComponentNameIndices.ElementAt(i).Value = componentNameIndices.ElementAt(i);
        }

        public int SlotNumber => _index + 1;// make it 1-base like in the device.

        public object Device { get; }

        public AutoResetPulsedProperty PresetAppliedTrigger => _presetAppliedTrigger;

        private AutoResetPulsedProperty _presetAppliedTrigger = new AutoResetPulsedProperty();

        public DevicePresetName(IDevicePreset preset)
        {
            // Single throws unless the preset holds exactly one item of each of these types.
            _name = preset.Items.OfType<ProgName>().Single();
            _lockedFlag = preset.Items.OfType<ProgFlags>().Single();
            _presetData = preset.Items.OfType<ProgData>().Single();

            _name.PropertyChanged += delegate { RaisePropertyChanged(nameof(PresetName)); };
            _presetData.PropertyChanged += delegate { PresetAppliedTrigger.Trigger(); };
            _lockedFlag.PropertyChanged += delegate { RaisePropertyChanged(nameof(LockedFlag)); };

            // OfType is deferred, so preset.Items is read again on every enumeration.
            _presetComponentNameIndices = preset.Items.OfType<PresetComponentNameIndex>();
            _index = preset.Index;

            Device = preset.Device;
            _deletePresetsCommand = new DelegateCommand(() => Delete());
        }

        private void Delete()
        {
            if (LockedFlag)
                return;

            // IsChecked is cleared before the name is blanked. Afterwards the name reads "(Empty)"
            // and the setter would ignore the change, leaving the slot checked.
            IsChecked = false;
            LockedFlag = false;
            SetPresetData(new byte[1]);
            // An empty string pads to 12 spaces, which reads back as "(Empty)".
            PresetName = string.Empty;

            foreach (var item in PresetComponentNameIndices)
                item.Value = 23;
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            // Logs the exception and reports it handled in every case.
            CrashLogger.LogException(exception);
            return true;
        }
    }
}
