/*
 * Holds the outcome of a database upgrade: backup file, start time, duration and result, settable
 * only inside this assembly.
 */
using System;
using System.IO;

namespace Daltetia.Database.Providers
{
    internal sealed class DbUpgradeResult : IUpgradeDatabaseResult
    {
        public FileInfo BackupFilePath { get; internal set; }
        public DateTime StartedOn { get; internal set; }
        public TimeSpan Duration { get; internal set; }
        public UpgradeDatabaseResults Result { get; internal set; }
    }
}
