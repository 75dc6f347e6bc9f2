/*
 * Lists a device view's states; Busy is the zero default.
 */
namespace Daltetia.Cataloguing.ViewModel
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
