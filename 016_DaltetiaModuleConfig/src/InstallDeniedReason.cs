namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Why an installation was refused; None unless the result is a denial.
    /// </summary>
    public enum InstallDeniedReason
    {
        None,
        UserTypeDenied,
        UserLibraryNotInstallable,
        OemAccountMismatch
    }
}
