/*
 * Three all-pass filter permission states, with UnknownState as the third.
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
