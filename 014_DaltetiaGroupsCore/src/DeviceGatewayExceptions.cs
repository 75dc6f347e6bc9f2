using System;

namespace Daltetia.Groups.Core;

/// <summary>
/// Raised when the device is not available for IO. The coordinator treats
/// the device as offline for the tick instead of propagating the error.
/// </summary>
public class DeviceOfflineException : Exception
{
    public string DeviceKey { get; }

    public DeviceOfflineException(string deviceKey)
        : base($"Device '{deviceKey}' is offline or not ready.")
    {
        DeviceKey = deviceKey;
    }
}

/// <summary>
/// Transport / IO failure that left the device state unknown.
/// </summary>
public class DeviceIoException : Exception
{
    /// <summary>
    /// The coordinator maps this to an offline state for the tick; it never reaches TickDeviceAsync
    /// callers.
    /// </summary>
    public DeviceIoException(string message, Exception? inner = null)
        : base(message, inner) { }
}
