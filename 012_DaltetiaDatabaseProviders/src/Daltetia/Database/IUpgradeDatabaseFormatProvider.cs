using System;

namespace Daltetia.Database
{
    /// <summary>
    /// Converts a database file in place to the current encrypted LiteDB format, backing up the
    /// original. Implemented by UpgradeLiteDbProvider_v5_0_14.
    /// </summary>
    public interface IUpgradeDatabaseFormatProvider
    {
        IUpgradeDatabaseResult Upgrade(string sourceFile, Action<UpgradeStepInfo> feedback);
    }
}
