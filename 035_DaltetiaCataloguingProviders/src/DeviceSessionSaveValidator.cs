/*
 * Checks devices before a session save and collects a failure for each problem rather than
 * stopping at the first. A device can yield two failures: one when it is not authenticated and one
 * when its rack location or position still holds the default. A null sequence and null devices
 * produce no failures, so the result is then empty.
 */
using Daltetia;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Cataloguing.Providers
{
    [Export(typeof(IDeviceSessionSaveValidator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class DeviceSessionSaveValidator : IDeviceSessionSaveValidator
    {
        public DeviceSessionSaveValidationResult Validate(IEnumerable<IO.IDevice> devices)
        {
            var failures = new List<DeviceSessionSaveFailure>();

            // A null sequence is treated the same as an empty one and yields a result with no
            // failures.
            if (devices == null)
                return new DeviceSessionSaveValidationResult(failures);

            foreach (var device in devices.Where(d => d != null))
            {
                if (!device.DeviceInfo.IsAuthenticated)
                {
                    var deviceLabel = BuildDeviceLabel(device);
                    var message = $"Cannot save '{deviceLabel}': device is not authenticated. " +
                        "Re-authenticate the device or disconnect it before saving.";
                    failures.Add(new DeviceSessionSaveFailure(device, deviceLabel, "device is not authenticated", message));
                }

                // Checked independently of authentication, so an unauthenticated device with an
                // unset rack produces two failure entries.
                if (TryGetUnsetIdentifierReason(device, out var reason))
                {
                    var deviceLabel = BuildDeviceLabel(device);
                    var message = $"Cannot save '{deviceLabel}': {reason}. " +
                        "Assign a rack location and position (01-99) before saving.";
                    failures.Add(new DeviceSessionSaveFailure(device, deviceLabel, reason, message));
                }
            }

            return new DeviceSessionSaveValidationResult(failures);
        }

        /// <summary>
        /// Builds one reason covering both fields; for example both default gives "rack location
        /// and position are unset (00)", and only position default gives "rack position is unset
        /// (00)".
        /// </summary>
        private static bool TryGetUnsetIdentifierReason(IO.IDevice device, out string reason)
        {
            var unset = new List<string>();
            // A missing layout or rack entity passes null to the formatter check.
            if (Daltetia.Host.Infrastructure.RackFormatter.IsDefaultRackLocation(device.Layout?.RackLocation?.Value))
                unset.Add("location");
            if (Daltetia.Host.Infrastructure.RackFormatter.IsDefaultPosition(device.Layout?.RackPosition?.Value))
                unset.Add("position");

            if (unset.Count == 0)
            {
                reason = null;
                return false;
            }

            var verb = unset.Count == 1 ? "is" : "are";
            reason = $"rack {string.Join(" and ", unset)} {verb} unset (00)";
            return true;
        }

        /// <summary>
        /// Falls back from the layout name to the model name with model and interface numbers, then
        /// to the numbers alone; a blank name with model "X", ModelNo 12 and InterfaceNo 3 gives "X
        /// (12.3)".
        /// </summary>
        private static string BuildDeviceLabel(IO.IDevice device)
        {
            var name = device.Layout?.DeviceName?.Value;
            if (!string.IsNullOrWhiteSpace(name))
                return name;

            var modelName = device.DeviceInfo.OemModelName;
            if (!string.IsNullOrWhiteSpace(modelName))
                return $"{modelName} ({device.DeviceInfo.ModelNo}.{device.DeviceInfo.InterfaceNo})";

            return $"model {device.DeviceInfo.ModelNo}.{device.DeviceInfo.InterfaceNo}";
        }
    }
}
