using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// True when two device references denote the same device instance.
    ///
    /// Identity is DeviceInfo.DeviceHandle — not reference equality on IDevice.
    ///
    /// Returns false when either device or its DeviceInfo is null.
    /// </summary>
    public static class DeviceIdentity
    {
        /// <summary>
        /// Two distinct IDevice objects with equal handles count as the same device; one object
        /// without DeviceInfo does not match itself.
        /// </summary>
        public static bool AreSame(IDevice a, IDevice b)
            => a?.DeviceInfo != null && b?.DeviceInfo != null && a.DeviceInfo.DeviceHandle == b.DeviceInfo.DeviceHandle;
    }
}
