/*
 * Moves an older session database file, sessions.db, into the current format and location, and can
 * undo that move. Execute looks for the file in the session directory and asks the format upgrade
 * provider to convert it. Depending on the result, it then copies the file, deletes it, or stops,
 * and records the upgrade result and the new file in fields. Rollback reads those fields, so it
 * must be called on the same instance after Execute. The part is non-shared, so each import gets
 * its own instance and state.
 */
namespace Daltetia.Session.Providers
{
    using Database;
    using System;
    using System.ComponentModel.Composition;
    using System.IO;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14
    {
        [ImportingConstructor]
        public DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14(ExportFactory<SessionDatabaseInfo> locationFactory,
            ExportFactory<IUpgradeDatabaseFormatProvider> dbFormatUpgradeFactory)
        {
            _locationFactory = locationFactory;
            _dbFormatUpgradeFactory = dbFormatUpgradeFactory;
        }

        public void Execute()
        {
            using (var sessionDbLocationLtc = _locationFactory.CreateExport())
            {
                if (!sessionDbLocationLtc.Value.Directory.Exists)
                {
                    return;
                }

                // Kept in a field because Rollback copies the backup back to this path.
                _oldSessionFileInfo = new FileInfo(Path.Combine(sessionDbLocationLtc.Value.Directory.FullName, "sessions.db"));
                if (_oldSessionFileInfo.Exists)
                {
                    using (var dbUpgradeProviderLtc = _dbFormatUpgradeFactory.CreateExport())
                    {
                        try
                        {
                            // The result is stored before the switch, so Rollback acts on it even
                            // when a later copy or delete fails; the progress callback is ignored.
                            _upgradedResult = dbUpgradeProviderLtc.Value.Upgrade(_oldSessionFileInfo.FullName,
                                stepInfo => { });

                            switch (_upgradedResult.Result)
                            {
                                case UpgradeDatabaseResults.Success:
                                    {
                                        // Overwrites any file already at the current location,
                                        // then removes the old file.
                                        File.Copy(_oldSessionFileInfo.FullName, sessionDbLocationLtc.Value.File.FullName, true);
                                        _newSessionFile = sessionDbLocationLtc.Value.File;
                                        _oldSessionFileInfo.Delete();
                                        break;
                                    }
                                // A file that the upgrade provider does not recognise is deleted
                                // without being copied.
                                case UpgradeDatabaseResults.WrongFormat:
                                    {
                                        _oldSessionFileInfo.Delete();
                                        break;
                                    }
                                // _newSessionFile is left unset in this case, unlike in the
                                // Success case.
                                case UpgradeDatabaseResults.AlreadyUpgraded:
                                    {
                                        // it could have been copied and be still in use by the provider, so we copy it.
                                        File.Copy(_oldSessionFileInfo.FullName, sessionDbLocationLtc.Value.File.FullName, true);
                                        _oldSessionFileInfo.Delete();
                                    }
                                    break;

                                // Any other result value stops the step with
                                // NotImplementedException.
                                default: throw new NotImplementedException();
                            }
                        }
                        catch (FileNotFoundException)
                        {
                            // A missing file during the upgrade ends the step without an error and
                            // leaves _upgradedResult unset, so Rollback then does nothing.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the file and ignores any exception, so Rollback carries on past files that are
        /// missing or locked.
        /// </summary>
        private void TryDelete(FileInfo info)
        {
            try
            {
                info.Delete();
            }
            catch (Exception)
            {
            }
        }

        public void Rollback()
        {
            // Only an upgrade that returned a result is undone: the backup is restored to the old
            // path, and the new file and the backup are removed.
            if (null != _upgradedResult)
            {
                _upgradedResult.BackupFilePath.CopyTo(_oldSessionFileInfo.FullName, true);
                TryDelete(_newSessionFile);
                TryDelete(_upgradedResult.BackupFilePath);
            }
        }

        private readonly ExportFactory<SessionDatabaseInfo> _locationFactory;
        private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _dbFormatUpgradeFactory;
        private IUpgradeDatabaseResult _upgradedResult;
        private FileInfo _oldSessionFileInfo;
        private FileInfo _newSessionFile;
    }
}
