/*
 * Whether flattening is allowed, disallowed, concealed or in an unknown state.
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
