/*
 * Migrates a sessions.db file in the session directory through an injected format upgrader, then
 * moves the result to the session database path and deletes the old file. Execute stores the
 * upgrade result and both file locations in instance fields, and Rollback reads them to restore
 * the backup. Rollback therefore does something only after Execute has received a result from
 * Upgrade. Each Execute creates fresh exports of the location and the upgrader and disposes them
 * at the end, and NonShared creation gives every import its own instance and fields.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Daltetia.Database;

namespace Daltetia.Session.Providers
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    internal sealed class DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14
    {
        private readonly ExportFactory<SessionDatabaseInfo> _locationFactory;
        private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _dbFormatUpgradeFactory;
        /// <summary>
        /// Stays null until Upgrade returns, which is what Rollback checks before touching any
        /// file.
        /// </summary>
        private IUpgradeDatabaseResult _upgradedResult = null;
        private FileInfo _oldSessionFileInfo;
        private FileInfo _newSessionFile;

        public void Execute()
        {
            using (var locationContext = _locationFactory.CreateExport())
            {
                // With no session directory there is nothing to migrate, so the step ends quietly.
                if (!locationContext.Value.Directory.Exists)
                    return;

                _oldSessionFileInfo = new FileInfo(Path.Combine(locationContext.Value.Directory.FullName, "sessions.db"));

                if (_oldSessionFileInfo.Exists)
                {
                    using (var globalLibraryDirectoryInfoContext = _dbFormatUpgradeFactory.CreateExport())
                    {
                        try
                        {
                            // Upgrade gets a progress callback that ignores every step it reports.
                            _upgradedResult = globalLibraryDirectoryInfoContext.Value.Upgrade(_oldSessionFileInfo.FullName, stepInfo => { });

                            switch (_upgradedResult.Result)
                            {
                                // The upgraded file still sits at the old path, so it is copied
                                // over the target, overwriting any file there, before the old path
                                // is removed.
                                case UpgradeDatabaseResults.UpgradeSuccessOldFormatDeleted:
                                    File.Copy(_oldSessionFileInfo.FullName, locationContext.Value.File.FullName, true);
                                    _newSessionFile = locationContext.Value.File;
                                    _oldSessionFileInfo.Delete();
                                    break;
                                // A corrupt database is deleted without being copied, and
                                // _newSessionFile stays unset.
                                case UpgradeDatabaseResults.LibraryDatabaseCorrupt:
                                    _oldSessionFileInfo.Delete();
                                    break;
                                // The file is still copied to the target and removed from the old
                                // path even though no backup was made.
                                case UpgradeDatabaseResults.BackupFailed:
                                    File.Copy(_oldSessionFileInfo.FullName, locationContext.Value.File.FullName, true);
                                    _oldSessionFileInfo.Delete();
                                    break;
                                // Any other result ends Execute with NotImplementedException.
                                default:
                                    throw new NotImplementedException();
                            }
                        }
                        catch (FileNotFoundException)
                        {
                            // A file that vanishes during the upgrade or copy ends the step
                            // without an error.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swallows every exception so that Rollback goes on to its later steps when a delete
        /// fails.
        /// </summary>
        private void TryDelete(FileInfo info)
        {
            try
            {
                info.Delete();
            }
            catch (Exception)
            { }
        }

        public void Rollback()
        {
            if (_upgradedResult != null)
            {
                // The backup is restored over the old path first, so the session data survives
                // even if both deletes below fail.
                _upgradedResult.BackupFilePath.CopyTo(_oldSessionFileInfo.FullName, true);
                TryDelete(_newSessionFile);
                TryDelete(_upgradedResult.BackupFilePath);
            }
        }

        [ImportingConstructor]
        public DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14(
            ExportFactory<SessionDatabaseInfo> locationFactory,
            ExportFactory<IUpgradeDatabaseFormatProvider> dbFormatUpgradeFactory)
        {
            _locationFactory = locationFactory;
            _dbFormatUpgradeFactory = dbFormatUpgradeFactory;
        }
    }
}
