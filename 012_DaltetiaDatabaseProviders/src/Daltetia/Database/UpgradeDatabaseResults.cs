namespace Daltetia.Database
{
    /// <summary>
    /// The outcome of <see cref="IUpgradeDatabaseFormatProvider.Upgrade"/>.
    /// </summary>
    public enum UpgradeDatabaseResults
    {
        /// <summary>Upgraded; the original is kept at BackupFilePath.</summary>
        Success,
        /// <summary>Already in the current format; nothing was changed.</summary>
        AlreadyUpgraded,
        /// <summary>Not a database this upgrade can convert; the source was left untouched.</summary>
        WrongFormat,
    }
}
