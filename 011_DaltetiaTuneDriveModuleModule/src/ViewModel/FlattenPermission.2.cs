/*
 * Four flatten permission states, with Concealed alongside Allowed and Disallowed.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public enum FlattenPermission
    {
        Allowed,
        Disallowed,
        Concealed,
        UnknownState
    }
}
