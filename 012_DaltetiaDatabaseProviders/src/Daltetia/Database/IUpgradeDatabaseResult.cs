using System.IO;

namespace Daltetia.Database
{
    public interface IUpgradeDatabaseResult
    {
        UpgradeDatabaseResults Result { get; }

        /// <summary>
        /// The copy of the original file, set only on <see cref="UpgradeDatabaseResults.Success"/>.
        /// </summary>
        FileInfo BackupFilePath { get; }
    }
}
