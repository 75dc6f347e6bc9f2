/*
 * Records a device's rack location and position at construction, so RestoreOriginalLocation can
 * later write them back and clear the pending-new-rack flag.
 */
namespace Daltetia.Devices.Explorer.Module.ViewModel {
    internal sealed class DeviceDragData {
        public DeviceDragData(DeviceViewModelBase device) {
            Device = device;
            OriginalRackLocation = device.RackLocation;
            OriginalRackPosition = device.RackPosition;
        }

        public DeviceViewModelBase Device { get; }

        public string OriginalRackLocation { get; }

        public string OriginalRackPosition { get; }

        // Restore the device to the location it occupied at the start of the drag.
        public void RestoreOriginalLocation() {
            // When the location differs, both values are written back. Otherwise only a differing
            // position is, so equal values are never reassigned.
            if (Device.RackLocation != OriginalRackLocation) {
                Device.RackLocation = OriginalRackLocation;
                Device.RackPosition = OriginalRackPosition;
            }
            else if (Device.RackPosition != OriginalRackPosition) {
                Device.RackPosition = OriginalRackPosition;
            }
            Device.IsPendingNewRack = false;
        }
    }
}
