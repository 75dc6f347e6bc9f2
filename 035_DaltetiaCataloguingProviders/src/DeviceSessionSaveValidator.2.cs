/*
 * Checks devices before a session save and returns every problem it finds rather than stopping at
 * the first. One device can yield two failures: one for missing authentication and one for an
 * unset rack location or position. Null input and null entries produce no failures.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Cataloguing.Providers;

[Export(typeof(IDeviceSessionSaveValidator))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class DeviceSessionSaveValidator : IDeviceSessionSaveValidator
{
    public DeviceSessionSaveValidationResult Validate(IEnumerable<IDevice> devices)
    {
        var failures = new List<DeviceSessionSaveFailure>();
        // A null sequence is treated as empty and gives a result with no failures.
        if (devices is null)
        {
            return new(failures);
        }

        foreach (var device in devices.Where(d => d is not null))
        {
            if (!device.DeviceInfo.IsAuthenticated)
            {
                var unAuthenticatedLabel = BuildDeviceLabel(device);
                var unAuthenticatedUserMessage = $"Cannot save '{unAuthenticatedLabel}': device is not authenticated. Re-authenticate the device or disconnect it before saving.";
                failures.Add(new(device, unAuthenticatedLabel, "device is not authenticated", unAuthenticatedUserMessage));
            }

            // This check runs even when authentication has already failed, so one device can add
            // two entries.
            if (TryGetUnsetIdentifierReason(device, out var unsetReason))
            {
                var deviceLabel = BuildDeviceLabel(device);
                var userMessage = $"Cannot save '{deviceLabel}': {unsetReason}. Assign a rack location and position (01-99) before saving.";
                failures.Add(new(device, deviceLabel, unsetReason, userMessage));
            }
        }

        return new(failures);
    }

    private static bool TryGetUnsetIdentifierReason(IDevice device, out string reason)
    {
        var unsetParts = new List<string>();

        var location = device.Layout?.RackLocation?.Value;
        // Location and position are checked separately and merged into one reason. If only the
        // location is default, the reason is "rack location is unset (00)". If both are default,
        // it is "rack location and position are unset (00)".
        if (RackFormatter.IsDefaultRackLocation(location))
        {
            unsetParts.Add("location");
        }

        var position = device.Layout?.RackPosition?.Value;
        if (RackFormatter.IsDefaultPosition(position))
        {
            unsetParts.Add("position");
        }

        if (unsetParts.Count == 0)
        {
            reason = null;
            return false;
        }

        var verb = unsetParts.Count == 1 ? "is" : "are";
        reason = $"rack {string.Join(" and ", unsetParts)} {verb} unset (00)";
        return true;
    }

    /// <summary>
    /// Prefers the layout name, then the OEM model name with model and interface numbers. With a
    /// blank name, OemModelName "Amp", ModelNo 5 and InterfaceNo 2, the label is "Amp (5.2)".
    /// Without a model name it is "model 5.2".
    /// </summary>
    private static string BuildDeviceLabel(IDevice device)
    {
        var deviceName = device.Layout?.DeviceName?.Value;
        if (!string.IsNullOrWhiteSpace(deviceName))
        {
            return deviceName;
        }

        var oemModel = device.DeviceInfo.OemModelName;
        if (!string.IsNullOrWhiteSpace(oemModel))
        {
            return $"{oemModel} ({device.DeviceInfo.ModelNo}.{device.DeviceInfo.InterfaceNo})";
        }

        return $"model {device.DeviceInfo.ModelNo}.{device.DeviceInfo.InterfaceNo}";
    }
}
