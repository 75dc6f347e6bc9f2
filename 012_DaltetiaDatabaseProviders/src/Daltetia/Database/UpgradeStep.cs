namespace Daltetia.Database
{
    /// <summary>
    /// The stages an <see cref="IUpgradeDatabaseFormatProvider"/> reports, in the order they run.
    /// </summary>
    public enum UpgradeStep
    {
        CopyToWorkingTempFile,
        CheckForUpgradeRequirement,
        UpgradeProcess,
        UpgradeProcessCompleted,
        RebuildUpgradeProcess,
        RebuildUpgradeProcessCompleted,
        VerifyUpgradedFile,
        CopyToOriginalSource,
    }
}
