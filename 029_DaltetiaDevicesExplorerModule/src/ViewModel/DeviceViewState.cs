/*
 * Enumerates the states a device view can be in.
 */
namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    public enum DeviceViewState
    {
        Busy,
        Ready,
        Unavailable,
        RequiresFirmwareUpdate,
    }
}
