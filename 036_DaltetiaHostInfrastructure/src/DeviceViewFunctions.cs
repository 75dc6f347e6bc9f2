namespace Daltetia.Host.Infrastructure;

/// <summary>
/// Operations applied to the devices of the current view.
/// </summary>
public enum DeviceViewFunctions
{
    /// <summary>
    /// Payload values of DeviceViewFunctionCalledEvent for the current view.
    /// </summary>
    Sort = 0,
    SleepAll = 1,
    WakeAll = 2,
    MuteAll = 3,
    UnmuteAll = 4,
}
