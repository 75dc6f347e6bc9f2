using Daltetia.IO;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Creates an <see cref="IDeviceBulkUpdateAdapter"/> for a specific session device.
    /// Domain services depend on this interface instead of constructing
    /// <see cref="SessionDeviceBulkUpdateAdapter"/> directly.
    ///
    /// This is the mandatory seam separating session-specific sync decisions
    /// (what to push, to which device) from the hardware transport
    /// (<see cref="IDeviceBulkUpdateAdapter"/>). Domain services must never
    /// construct the session adapter or any transport directly.
    /// </summary>
    public interface ISessionDeviceUpdateFactory
    {
        /// <param name="sessionDevice">The session's saved capture of the device.</param>
        /// <param name="destinationDevice">The live device to push updates to.</param>
        IDeviceBulkUpdateAdapter Create(SessionDevice sessionDevice, IDevice destinationDevice,
            bool includePresets, bool includeSnapshots, bool includeNetworkConfig = false);
    }
}
