using System.Runtime.CompilerServices;
using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    internal static class DaltetiaDeviceKey
    {
        /// <summary>
        /// Uses the device handle as 8 hex digits, so handle 255 gives "garsanix:000000FF". Without
        /// device info it falls back to the identity hash, which identifies only this object
        /// instance.
        /// </summary>
        public static string Of(IDevice device)
        {
            var info = device.DeviceInfo;
            return info != null
                ? string.Format("garsanix:{0:X8}", info.DeviceHandle)
                : string.Format("device:{0:X8}", RuntimeHelpers.GetHashCode(device));
        }

        /// <summary>
        /// Unlike TryRef, no null or range check is made, and the cast throws if Device is not an
        /// IDevice.
        /// </summary>
        public static ChannelRef Ref(IInputChannel channel) => new ChannelRef(Of((IDevice)channel.Device), channel.DeviceChannelNo);

        /// <summary>Device-scoped reference for a host channel model with a device
        /// back-reference and a device-layout slot index in 0..7; false otherwise.</summary>
        public static bool TryRef(IInputChannel channel, out ChannelRef reference)
        {
            if (channel?.Device is IDevice device && channel.DeviceChannelNo >= 0 && channel.DeviceChannelNo < 8)
            {
                reference = new ChannelRef(Of(device), channel.DeviceChannelNo);
                return true;
            }
            reference = default;
            return false;
        }
    }
}
