/*
 * Wraps one device preset slot for data binding. The constructor pulls the slot's name, lock flag,
 * data and component-index items, plus the layout's matching module type, and the properties read
 * and write those items directly. Changes to those items come back as property-change
 * notifications, and changes to the data pulse PresetAppliedTrigger. Delete, reached through
 * DeletePresetCommand, resets an unlocked slot to its empty state.
 */
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.UserModulePreset.Features.Module.DevicePresets
{
    [System.Diagnostics.DebuggerDisplay("{PresetName} Slot:{SlotNumber} Locked:{LockedFlag} [typeof(DevicePresetName)]")]
    sealed class DevicePresetName : BindableBase
    {
        bool _isChecked;
        readonly ProgName _name;
        readonly ProgFlags _lockedFlag;
        readonly ProgData _presetData;
        readonly ProgModuleType _moduleType;
        readonly IEnumerable<PresetComponentNameIndex> _presetComponentNameIndices;
        int _index;

        readonly Prism.Commands.DelegateCommand _deletePresetsCommand;
        public System.Windows.Input.ICommand DeletePresetCommand
        {
            get { return _deletePresetsCommand; }
        }

        public bool IsEmpty
        {
            get
            {
                // Checks the raw name; unlike PresetName, it does not strip NUL characters first.
                return string.IsNullOrWhiteSpace(_name.Value);
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Writes are ignored while the slot shows as empty, so an empty slot cannot be
                // checked.
                if (PresetName != "(Empty)")
                {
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
            // NUL characters are removed only for the emptiness test; a non-empty name is returned
            // unchanged, NULs included.
            get { return string.IsNullOrWhiteSpace(_name.Value?.Replace("\0", "")) ? "(Empty)" : _name.Value; }
            set
            {
                // Names are forced to exactly 12 characters: "Live" gets 8 trailing spaces, and a
                // 15-character name loses its last 3. The value must not be null, since PadRight
                // is called on it.
                value = value.PadRight(12).Substring(0, 12);
                _name.Value = value;
                RaisePropertyChanged();
            }
        }

        internal bool AnyPresetHasBeenSelected;

        public bool LockedFlag
        {
            get { return _lockedFlag.Value == 1; }
            set
            {
                _lockedFlag.Value = value ? 1 : 0;
                RaisePropertyChanged();
            }
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            // Logs through the crash logger and always returns true, reporting the exception as
            // handled.
            CountlyAnalytics.CrashLogger.LogException(exception);
            return true;
        }

        public IEnumerable<PresetComponentNameIndex> PresetComponentNameIndices
        {
            get { return _presetComponentNameIndices; }
        }

        public ProgData GetPresetData()
        {
            return _presetData;
        }

        public void SetPresetData(byte[] data)
        {
            _presetData.Value = data;
        }

        public int SlotNumber
        {
            // The index is zero-based, so index 0 is shown as slot 1.
            get { return _index + 1; }
        }

        AutoResetPulsedProperty _presetAppliedTrigger = new AutoResetPulsedProperty();

        public AutoResetPulsedProperty PresetAppliedTrigger
        {
            get { return _presetAppliedTrigger; }
        }

        public DevicePresetName(IDevicePreset preset)
        {
            // Single throws unless the preset holds exactly one item of each type. The module type
            // is the layout entity that shares the preset data's object number.
            _name = preset.Items.OfType<ProgName>().Single();
            _lockedFlag = preset.Items.OfType<ProgFlags>().Single();
            _presetData = preset.Items.OfType<ProgData>().Single();
            _moduleType = ((IDevice)preset.Device).Layout.AllEntities.OfType<ProgModuleType>().Single(i => i.ObjectNumber == _presetData.ObjectNumber);
            _name.PropertyChanged += (sender, args) => RaisePropertyChanged("PresetName");
            _presetData.PropertyChanged += (sender, args) => PresetAppliedTrigger.Trigger();
            _lockedFlag.PropertyChanged += (sender, args) => RaisePropertyChanged("LockedFlag");
            // This is a deferred OfType query, so it is evaluated against preset.Items again on
            // every enumeration.
            _presetComponentNameIndices = preset.Items.OfType<PresetComponentNameIndex>();
            _index = preset.Index;
            Device = preset.Device;
            _deletePresetsCommand = new Prism.Commands.DelegateCommand(() => Delete());
        }

        void Delete()
        {
            // Locked slots are left untouched; the command has no CanExecute, so this check is the
            // only guard.
            if (LockedFlag)
            {
                return;
            }

            // Cleared before the name is emptied, because once PresetName reads "(Empty)" the
            // IsChecked setter ignores writes.
            IsChecked = false;

            LockedFlag = false;

            SetPresetData(new byte[1]);

            // The empty string is padded to 12 spaces, which PresetName then reports as "(Empty)".
            PresetName = string.Empty;
            _moduleType.Value = 0;
            
            foreach (var i in PresetComponentNameIndices)
            {
                i.Value = 23;
            }
        }


        public object Device { get; }

        internal void SetComponentNameIndexes(IEnumerable<int> componentNameIndices)
        {
            // Copies pairwise up to the shorter sequence. With 4 slots and 6 values, only the
            // first 4 values are used; with 6 slots and 4 values, the last 2 slots keep their old
            // values.
            for (int loop = 0, maxLoop = System.Math.Min(_presetComponentNameIndices.Count(), componentNameIndices.Count()); loop < maxLoop; ++loop)
            {
                _presetComponentNameIndices.ElementAt(loop).Value = componentNameIndices.ElementAt(loop);
            }
        }

        internal void SetModuleType(int outputCount)
        {
            // An empty slot gets -1 whatever the count, while Delete writes 0 instead.
            _moduleType.Value = IsEmpty ? -1 : outputCount;
        }
    }
}
