/*
 * Tracks which component names each attached device reports, grouped per OEM brand id, and tells
 * the selected preset's owner whether those names disagree with the names the branding data
 * expects. Devices come in through FindDevices or the LoadDevice handlers. Each one is subscribed
 * to its lifecycle events, so that Ready re-adds its names and Terminated, Unavailable or
 * Disconnected removes them. Every change sets _devicesChanged and, while a preset is selected,
 * reruns UpdateSelectedOemComponentNameMismatch, which reports through the constructor's callback.
 * UpdateOutputDspNames turns the mismatching groups into per-slot corrections for the drop-down
 * view model, and Dispose detaches every handler this class attached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.Branding;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModulePreset.Infrastructure.Providers;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using Prism.Events;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    /// <summary>
    /// Devices are attached through the GUI invoker, and the OemComponentNamesUpdated subscription
    /// asks for the UI thread, so the shared maps are changed from those paths.
    /// </summary>
    internal sealed class ComponentNameManager : IDisposable {
        private bool _isDisposed;
        readonly AttachedDeviceSupervisors _deviceSupervisors;
        readonly ComponentNameResolverProvider _componentNameResolverProvider;
        readonly IOemBrandingInfoProvider _brandingProvider;
        readonly IOemComponentNamesProvider _componentNameProvider;
        readonly OemComponentNameDropDownViewModel _oemComponentNameDialogViewModel;
        readonly Action<bool> _selectedOemComponentNameMismatchCallback;
        private IEventAggregator _eva;

        /// <summary>
        /// Holds the preset whose OEM id is rechecked after every device change; while it is null,
        /// device events only update the groups.
        /// </summary>
        private PresetViewModel _selectedPresetVm;
        /// <summary>
        /// Together with _devicesChanged, this caches the last evaluated OEM id so that repeated
        /// checks with no device change are skipped.
        /// </summary>
        private string _currentOemId;
        private bool _devicesChanged;
        /// <summary>
        /// Maps an OEM brand id to groups of devices, where each group holds one list of normalized
        /// component names and every device that reports it.
        /// </summary>
        private ConcurrentDictionary<string, List<DevicesComponentNames>> _componentNames = new ConcurrentDictionary<string, List<DevicesComponentNames>>();
        /// <summary>
        /// Holds the devices that currently have this class's handlers attached, so Dispose can
        /// detach them even when they are in no name group.
        /// </summary>
        private readonly HashSet<IDevice> _subscribedDevices = new HashSet<IDevice>();

        internal ComponentNameManager(
            AttachedDeviceSupervisors deviceSupervisors,
            ComponentNameResolverProvider componentNameResolverProvider,
            IOemBrandingInfoProvider brandingProvider,
            IOemComponentNamesProvider componentNameProvider,
            OemComponentNameDropDownViewModel oemComponentNameDialogViewModel,
            Action<bool> selectedOemComponentNameMismatchCallback,
            IEventAggregator eventAggregator) {

            _deviceSupervisors = deviceSupervisors;
            _componentNameResolverProvider = componentNameResolverProvider;
            _brandingProvider = brandingProvider;
            _componentNameProvider = componentNameProvider;
            _oemComponentNameDialogViewModel = oemComponentNameDialogViewModel;
            _selectedOemComponentNameMismatchCallback = selectedOemComponentNameMismatchCallback;
            // Starting as true makes the first UpdateSelectedOemComponentNameMismatch call
            // evaluate even if its OEM id equals the initial null _currentOemId.
            _devicesChanged = true;

            _eva = eventAggregator;
            _eva.GetEvent<OemComponentNamesUpdated>().Subscribe(OnComponentNameValueChanged, ThreadOption.UIThread);
        }

        internal void SetSelectedPreset(PresetViewModel selectedPresetVm) => _selectedPresetVm = selectedPresetVm;

        internal void ClearSelection() => _selectedPresetVm = null;

        internal async Task FindDevices() {
            // Without discovery services no devices are collected and no handlers are attached.
            if (_deviceSupervisors.Availability == DiscoveryServiceAvailability.None)
                return;

            // Each task snapshots one supervisor's device list on the thread pool, then hands the
            // loop to SafeGuiInvoker; the physical and virtual lists are loaded side by side.
            Task addPhysicalDevices = Task.Factory.StartNew(() => {
                var physicalDevices = _deviceSupervisors.Physical.DevicesCopy;
                SafeGuiInvoker.TryInvoke(() => {
                    foreach (var device in physicalDevices) {
                        AddNewDevice(device);
                    }
                }, true);
            });
            Task addVirtualDevices = Task.Factory.StartNew(() => {
                var virtualDevices = _deviceSupervisors.Virtual.DevicesCopy;
                SafeGuiInvoker.TryInvoke(() => {
                    foreach (var device in virtualDevices) {
                        AddNewDevice(device);
                    }
                }, true);
            });

            await Task.WhenAll(addPhysicalDevices, addVirtualDevices);
        }

        private void AddNewDevice(IDevice device) {
            if (device == null)
                return;

            // Devices without an OEM brand id get handlers attached but join no name group.
            if (device.DeviceInfo.OemBrandId != null) {
                AddComponentNames(device);
            }

            // Detaching first keeps one set of handlers per device when the same device arrives
            // both from FindDevices and from a LoadDevice event.
            RemoveDevice(device);

            device.Ready += Device_Ready;
            device.Terminated += Device_Terminated;
            device.Unavailable += Device_Unavailable;
            device.DeviceDisconnected += Device_Disconnected;
            _subscribedDevices.Add(device);
        }

        /// <summary>
        /// Unsubscribes from all IDevice events IStatusReportingBase.Ready, IStatusReportingBase.Terminated, IStatusReportingBase.Unavailable and IDevice.DeviceDisconnected.
        /// This ensures we don't subscribe multiple times.
        /// </summary>
        /// <param name="device"></param>
        private void RemoveDevice(IDevice device) {
            if (device == null)
                return;

            device.Ready -= Device_Ready;
            device.Terminated -= Device_Terminated;
            device.Unavailable -= Device_Unavailable;
            device.DeviceDisconnected -= Device_Disconnected;
            _subscribedDevices.Remove(device);
        }

        private void Device_Ready(object sender, EventArgs e) {
            if (sender is IDevice device)
                DeviceAdded(device);
        }

        /// <summary>
        /// Terminated, Unavailable and Disconnected all only remove the names; the handlers stay
        /// attached, so a later Ready event puts the device back into its group.
        /// </summary>
        private void Device_Terminated(object sender, EventArgs e) {
            if (sender is IDevice device)
                DeviceRemoved(device);
        }

        private void Device_Unavailable(object sender, EventArgs e) {
            if (sender is IDevice device)
                DeviceRemoved(device);
        }

        private void Device_Disconnected(object sender, DeviceDisconnectedEventArgs e) {
            if (sender is IDevice device)
                DeviceRemoved(device);
        }

        internal void LoadDevice(object sender, NewDeviceFoundEventArgs e) => SafeGuiInvoker.TryInvoke(() => AddNewDevice(e.Device), true);

        internal void LoadDevice(object sender, NewFallbackDeviceFoundEventArgs e) => SafeGuiInvoker.TryInvoke(() => AddNewDevice(e.Device), true);

        /// <summary>
        /// Only the event handlers are detached here, and the device's entries in _componentNames
        /// stay in place.
        /// </summary>
        internal void DisconnectDevice(object sender, TerminateDeviceEventArgs e) => SafeGuiInvoker.TryInvoke(() => RemoveDevice(e.Device), true);

        /// <summary>
        /// Adds the component names of the device, grouped by their values, if they do not already exist.
        /// </summary>
        /// <param name="device">creates or syncs a list of lists of component names mapped to OEM Ids</param>
        private void AddComponentNames(IDevice device) {

            // The flag is set before the null check, so even a call that changes nothing forces
            // the next mismatch check to evaluate.
            _devicesChanged = true;
            if (device.DeviceInfo.OemBrandId == null) { return; }
            var cnList = _componentNameResolverProvider.DeviceComponentNames(device);
            // Names are normalized with RackFormatter.NormalizeToTwoDigits before hashing and
            // storing, so groups and later comparisons use the normalized form.
            var cnValues = cnList.Select(componentName => RackFormatter.NormalizeToTwoDigits(componentName.Value)).ToList();
            var oemId = device.DeviceInfo.OemBrandId;
            var hashCode = GetHashOfComponentNameValues(cnValues);

            if (_componentNames.ContainsKey(oemId)) {
                var deviceComponentNames = _componentNames[oemId];
                foreach (var cn in deviceComponentNames) {
                    // A group is matched by the hash value alone, without comparing the lists, and
                    // a matching group gains the device instead of getting a new entry.
                    if (cn.HashCode == hashCode) {
                        cn.AddDeviceHandle(device);
                        return;
                    }
                }
                deviceComponentNames.Add(new DevicesComponentNames(cnValues.ToList(), new List<IDevice> { device }, hashCode));
            } else {
                // The first device of an OEM creates the key with a one-group list; later devices
                // of that OEM go through the branch above.
                _componentNames.TryAdd(oemId, new List<DevicesComponentNames> { new DevicesComponentNames(cnValues.ToList(), new List<IDevice> { device }, hashCode) });
            }
        }

        /// <summary>
        /// Folds the values in order, starting from 17: for ["a","b"] the result is (17*31 +
        /// hash("a"))*31 + hash("b"), and an empty list gives 17. The result depends on order, and
        /// the multiplication wraps in the default unchecked context.
        /// </summary>
        private int GetHashOfComponentNameValues(List<string> componentNames) => componentNames.Aggregate(17, (current, componentName) => current * 31 + componentName.GetHashCode());

        /// <summary>
        /// Removes the device from the component name groups of its OEM Id and drops groups that no longer hold a device.
        /// </summary>
        /// <param name="device">targeted device to remove the component values and handlers from</param>
        private void RemoveComponentNames(IDevice device) {
            _devicesChanged = true;
            if (device.DeviceInfo.OemBrandId == null) { return; }

            var oemId = device.DeviceInfo.OemBrandId;

            if (_componentNames.ContainsKey(oemId)) {
                var deviceComponentNameList = _componentNames[oemId];
                // Iterates a copy while the device is removed from every group of its OEM, since
                // the group in which it was registered is not known here.
                foreach (var deviceComponentNames in deviceComponentNameList.ToList()) {
                    deviceComponentNames.RemoveDeviceHandle(device);
                }
                // Groups that are left without devices are dropped; a group whose Devices is null
                // compares as not equal to 0 and is kept. An OEM with no groups left loses its
                // key, and UpdateSelectedOemComponentNameMismatch then reports no mismatch for it.
                deviceComponentNameList.RemoveAll(cn => cn.Devices?.Count == 0);
                if (deviceComponentNameList.Count == 0) {
                    _componentNames.TryRemove(oemId, out var lst);
                }
            }
        }

        private void DeviceAdded(IDevice device) {
            SafeGuiInvoker.TryInvoke(() => {
                AddComponentNames(device);
                if (_selectedPresetVm != null)
                    UpdateSelectedOemComponentNameMismatch(_selectedPresetVm.OemId);
            }, true);
        }

        private void DeviceRemoved(IDevice device) {
            SafeGuiInvoker.TryInvoke(() => {
                RemoveComponentNames(device);
                if (_selectedPresetVm != null)
                    UpdateSelectedOemComponentNameMismatch(_selectedPresetVm.OemId);
            }, true);
        }


        internal void UpdateSelectedOemComponentNameMismatch(string oemId) {
            // Skips the work and the callback when the same OEM id is checked again and no device
            // was added, removed or renamed since the last evaluation.
            if (_currentOemId == oemId && !_devicesChanged) return;
            _currentOemId = oemId;
            _devicesChanged = false;

            if (oemId == null || !_componentNames.ContainsKey(oemId)) {
                // An OEM with no attached named devices counts as no mismatch.
                _selectedOemComponentNameMismatchCallback?.Invoke(false);
                return;
            }

            // Two or more groups mean that devices of the same OEM report different name lists,
            // which counts as a mismatch without looking at the branding data.
            if (_componentNames[oemId].Count() > 1) {
                _selectedOemComponentNameMismatchCallback?.Invoke(true);
                return;
            }

            // With exactly one group, its names are compared against the expected list from the
            // branding and component-name providers.
            var expectedNames = GetExpectedComponentNamesForOem(_selectedPresetVm.OemId);

            var firstGroup = _componentNames[oemId].FirstOrDefault();
            var hasMismatch = ComponentNameSetComparer.HasMismatch(
                firstGroup?.ComponentNames,
                expectedNames);

            _selectedOemComponentNameMismatchCallback?.Invoke(hasMismatch);
        }

        private List<string> GetExpectedComponentNamesForOem(string oemId) {
            var oemInfoList = _brandingProvider.Fetch();
            // The brand entry is found by id, ignoring case, and its OemName then selects the
            // component-name set, also ignoring case.
            var brandInfo = oemInfoList.FirstOrDefault(i => string.Equals(i.Id, oemId, StringComparison.OrdinalIgnoreCase));
            var componentList = _componentNameProvider.Fetch();
            var focusedComponentName = componentList.FirstOrDefault(cn => brandInfo != null && string.Equals(cn.OemName, brandInfo.OemName, StringComparison.OrdinalIgnoreCase));

            if (focusedComponentName == null) {
                // When the brand or its name set is missing, the set of the brand marked
                // OemType.Default is used; here OemName is compared with ==, which is
                // case-sensitive.
                var defaultBrandInfo = oemInfoList.FirstOrDefault(i => i.OemType == OemType.Default);
                focusedComponentName = componentList.FirstOrDefault(cn => defaultBrandInfo != null && cn.OemName == defaultBrandInfo.OemName);
            }
            // Returns an empty list when neither lookup finds a set.
            return focusedComponentName?.ComponentNames?.Select(cn => cn.Name).ToList() ?? new List<string>();
        }

        internal void UpdateOutputDspNames() {
            // Expects a selected preset whose OEM id has an entry in _componentNames; both are
            // indexed directly here.
            var oemId = _selectedPresetVm.OemId;
            var expectedNames = GetExpectedComponentNamesForOem(oemId);
            var componentNameLists = _componentNames[oemId];
            var componentNamesUpdateList = new List<ComponentNamesUpdateList>();

            foreach (var cn in componentNameLists) {
                // Groups that match the expected names produce no entry, so the dialog lists only
                // the groups that need renaming.
                if (!ComponentNameSetComparer.HasMismatch(cn.ComponentNames, expectedNames)) continue;

                // The update refers to the group's own device list, so the dialog sees the same
                // list instance that RemoveComponentNames later changes.
                var componentNamesUpdate = new ComponentNamesUpdateList(
                    new List<int>(),
                    new List<string>(),
                    new List<string>(),
                    new List<string>(),
                    cn.Devices);

                // Only slots up to CommonSlotCount are compared. For example, current ["01","02"]
                // against expected ["01","03"] with a common count of 2 records slot 1 with
                // current "02" and correct "03".
                int commonSlots = ComponentNameSetComparer.CommonSlotCount(cn.ComponentNames, expectedNames);
                for (int slot = 0; slot < commonSlots; slot++) {
                    string current = cn.ComponentNames[slot];
                    string correct = expectedNames[slot];
                    if (current != correct) {
                        componentNamesUpdate.SlotNumbers.Add(slot);
                        componentNamesUpdate.CurrentNames.Add(current);
                        componentNamesUpdate.CorrectNames.Add(correct);
                    }
                }

                componentNamesUpdate.AllCorrectNames = expectedNames;
                componentNamesUpdateList.Add(componentNamesUpdate);
            }

            _oemComponentNameDialogViewModel.SetList(componentNamesUpdateList);
        }

        /// <summary>
        /// Each device is removed and re-added so that it moves into the group matching its new
        /// names, and the mismatch is rechecked after every device.
        /// </summary>
        private void OnComponentNameValueChanged(List<IDevice> devices) {
            foreach (var device in devices) {
                RemoveComponentNames(device);
                AddComponentNames(device);
                if (_selectedPresetVm != null)
                    UpdateSelectedOemComponentNameMismatch(_selectedPresetVm.OemId);
            }
        }

        /// <summary>
        /// Gives internal callers a name for Dispose; both go through the same _isDisposed guard,
        /// so a second call does nothing.
        /// </summary>
        internal void DisposeOf() => Dispose();

        private void Dispose(bool disposing) {
            if (!_isDisposed) {
                if (disposing) {
                    // Need to remove device event handlers 
                    if (_componentNames != null) {
                        // Devices that are in name groups are detached first, deduplicated because
                        // a device can appear in several groups.
                        var devices = _componentNames.Values.SelectMany(deviceList => deviceList)
                            .SelectMany(deviceComponentNames => deviceComponentNames.Devices)
                            .Distinct().ToList();
                        foreach (var device in devices) {
                            RemoveDevice(device);
                        }
                    }
                    // This second pass covers devices that were never added to a group, such as
                    // ones with no OEM brand id; it runs over a copy because RemoveDevice removes
                    // from the set.
                    foreach (var device in _subscribedDevices.ToList()) {
                        RemoveDevice(device);
                    }

                    _eva.GetEvent<OemComponentNamesUpdated>().Unsubscribe(OnComponentNameValueChanged);
                }

                _isDisposed = true;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
