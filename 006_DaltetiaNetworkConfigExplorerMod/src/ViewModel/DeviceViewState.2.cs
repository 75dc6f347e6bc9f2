/*
 * Names the five states a device's view can be in.
 */
namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    public enum DeviceViewState
    {
        Busy,
        Ready,
        Synchronising,
        Unavailable,
        RequiresFirmwareUpdate
    }
}
