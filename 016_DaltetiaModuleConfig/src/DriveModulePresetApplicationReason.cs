/*
 * Outcomes that IDriveModule.CanApply reports for a preset through its out parameter.
 */
namespace Daltetia.ModuleConfig
{
    public enum DriveModulePresetApplicationReason
    {
        OperationAllowed,
        OutputChannelsMismatched,
        OemMismatched
    }
}
