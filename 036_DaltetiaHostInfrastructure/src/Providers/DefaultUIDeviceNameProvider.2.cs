/*
 * Builds a display name from the layout's device name and the OEM model name. When both are
 * present they are joined as "name/model"; otherwise whichever one is present is used, and if
 * neither is, a fixed fallback text.
 */
using System.ComponentModel.Composition;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(IResolveUiDeviceNameProvider))]
    [PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class DefaultUIDeviceNameProvider : IResolveUiDeviceNameProvider
    {
        public string Parse(IDevice device)
        {
            // Removing NUL characters lets a name made only of padding count as blank below.
            var deviceName = device.Layout.DeviceName.Value.Replace("\0", "");
            var oemModelName = device.DeviceInfo.OemModelName;

            if (string.IsNullOrWhiteSpace(deviceName))
            {
                deviceName = oemModelName;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(oemModelName))
                {
                    deviceName = deviceName + '/' + oemModelName;
                }
            }

            if (string.IsNullOrWhiteSpace(deviceName))
            {
                deviceName = "Unnamed Device";
            }

            return deviceName;
        }
    }
}
