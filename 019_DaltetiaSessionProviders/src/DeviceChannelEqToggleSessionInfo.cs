/*
 * Holds the in-memory session state of one device channel's EQ toggle entries, built from a
 * DeviceChannelEqToggleSessionInfoLiteDb record. SetEqToggle and RemoveEqToggle edit Items and
 * then pass the whole object to the altered callback so its owner can persist it. Assigning
 * properties directly does not raise that callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Session.Providers
{
    sealed class DeviceChannelEqToggleSessionInfo : IDeviceChannelEqToggleSessionInfo
    {
        readonly Action<DeviceChannelEqToggleSessionInfo> _altered;

        public string Key { get; set; }
        public DateTime LastAccessedOn { get; set; }
        public int ChannelNumber { get; set; }
        public int DeviceHandle { get; set; }
        public int SelectedId { get; set; }
        public List<IEqToggleSessionInfo> Items { get; set; }

        /// <summary>
        /// An instance made this way has no altered callback, so its edits are not reported to
        /// anyone.
        /// </summary>
        public DeviceChannelEqToggleSessionInfo() => Items = new List<IEqToggleSessionInfo>();

        internal DeviceChannelEqToggleSessionInfo(DeviceChannelEqToggleSessionInfoLiteDb initialValues, Action<DeviceChannelEqToggleSessionInfo> altered)
        {
            Key = initialValues.Key;
            LastAccessedOn = initialValues.LastAccessedOn;
            ChannelNumber = initialValues.ChannelNumber;
            DeviceHandle = initialValues.DeviceHandle;
            SelectedId = initialValues.SelectedId;
            // Each stored entry is wrapped in a new EqToggleSessionInfo, so edits change the
            // wrappers and leave the record's list untouched.
            Items = new List<IEqToggleSessionInfo>(
                initialValues.Items.Select(i => (IEqToggleSessionInfo)new EqToggleSessionInfo(i)));
            _altered = altered;
        }

        public void SetEqToggle(int key, string name, bool isLocked, IEnumerable<EqTogglingCurveParamsStateBase> curveStates, IEnumerable<EqTogglingCurveParamsStateBase> resetCurveStates)
        {
            // Entries are matched by Key, taking the first match. For example, with keys 1 and 2
            // present, SetEqToggle(3, ...) appends a new entry, while SetEqToggle(2, ...)
            // overwrites that entry's name, lock flag and both curve state sets.
            var item = Items.FirstOrDefault(i => key == i.Key);
            if (item == null)
            {
                var item_ = new EqToggleSessionInfoLiteDb
                {
                    Key = key,
                    Name = name,
                    IsLocked = isLocked,
                    CurveStates = curveStates,
                    ResetCurveStates = resetCurveStates
                };

                Items.Add(new EqToggleSessionInfo(item_));
            }
            else
            {
                item.SetEqToggle(name, isLocked, curveStates, resetCurveStates);
            }
            _altered?.Invoke(this);
        }

        /// <summary>
        /// An unknown key returns without raising the altered callback.
        /// </summary>
        public void RemoveEqToggle(int key)
        {
            var item = Items.FirstOrDefault(i => key == i.Key);
            if (item == null)
                return;
            else
            {
                Items.Remove(item);
                _altered?.Invoke(this);
            }
        }
    }
}
