/*
 * Whether all-pass filter mode is allowed, disallowed or in an unknown state.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public enum AllPassFilterPermission
    {
        Allowed,
        Disallowed,
        UnknownState
    }
}
