/*
 * Upgrades a LiteDB database file to the format that opens with the default password, working on a
 * temporary copy so the source file is only replaced after the upgraded copy has been rebuilt and
 * checked. Upgrade copies the source, locks it, then tries to open the copy with the default
 * password. If that succeeds the file counts as already upgraded. If LiteDB fails with the
 * not-encrypted message, the copy is reopened in upgrade mode, rebuilt with the password and its
 * engine value checked, then the original is backed up and overwritten. Progress goes to a caller
 * callback held in a field between calls.
 */
using Prism.Events;
using Daltetia.Database.Providers.Properties;
using Daltetia.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.IO;
using LiteDB;
using LiteDB.Engine;
using System.Linq;

namespace Daltetia.Database.Providers
{
    /// <summary>
    /// Each import gets its own instance because of the non-shared policy, which matters since
    /// Upgrade keeps the callback and the source lock in instance fields.
    /// </summary>
    [Export(typeof(IUpgradeDatabaseFormatProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class UpgradeLiteDbProvider_v5_0_14 : IUpgradeDatabaseFormatProvider
    {
        private readonly IEventAggregator _eva;
        private readonly ExportFactory<IAppendFileInfoToExceptionDataProvider> _appenderFactory;
        /// <summary>
        /// Held from just after the working copy is made until the source is abandoned or about to
        /// be overwritten; set to null once disposed.
        /// </summary>
        private ExclusiveFileLock _sourceDbLock;
        /// <summary>
        /// Replaced at the start of every Upgrade call and read only through SafeFeedBack.
        /// </summary>
        private Action<UpgradeStepInfo> _feedback;

        [ImportingConstructor]
        public UpgradeLiteDbProvider_v5_0_14(IEventAggregator eva, ExportFactory<IAppendFileInfoToExceptionDataProvider> appenderFactory)
        {
            _eva = eva;
            _appenderFactory = appenderFactory;
        }

        /// <summary>
        /// Runs the callback and swallows whatever it throws, publishing it as an exception event,
        /// so a failing listener cannot abort an upgrade; if info is null the exception is dropped
        /// without logging, and a null _feedback ends up here the same way.
        /// </summary>
        private void SafeFeedBack(UpgradeStepInfo info)
        {
            try
            {
                this._feedback(info);
            }
            catch (Exception ex)
            {
                if (info != null)
                {
                    this._eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                    {
                        Exception = ex,
                        Details = $"Sending feedback from DB Upgrade Provider {info.Step}",
                        Title = ex.Message
                    });
                }
            }
        }

        /// <summary>
        /// Returns true with an open database the caller must dispose, or false with the exception
        /// after its data has been enriched with details of the working file.
        /// </summary>
        private bool TryUpgrade(FileInfo workingTempFile, out LiteDatabase upgradedDb, out Exception exception)
        {
            try
            {
                // No password is given because this path is reached only after opening with the
                // default password failed with the not-encrypted message; Upgrade = true lets
                // LiteDB convert the older file as it opens.
                var v_0_14_connStr = new ConnectionString()
                {
                    Upgrade = true,
                    Filename = workingTempFile.FullName,
                    Connection = ConnectionType.Direct
                };
                upgradedDb = new LiteDatabase(v_0_14_connStr);
                exception = null;
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                // The appender export is created per failure and disposed right after use.
                using (var lifetime = this._appenderFactory.CreateExport())
                {
                    lifetime.Value.Append(workingTempFile, ex, nameof(workingTempFile));
                }
                upgradedDb = null;
                return false;
            }
        }

        /// <summary>
        /// Ends in one of three results, AlreadyUpgraded, WrongFormat or Success; a failure during
        /// rebuild or verification is rethrown after cleanup instead of being turned into a result.
        /// </summary>
        public IUpgradeDatabaseResult Upgrade(string sourceFile, Action<UpgradeStepInfo> feedback)
        {
            DateTime startUpgrade = DateTime.Now;

            // maintain a ref. to the feedback action in a private member
            _feedback = feedback;

            // make sure the source file exists
            var supposedToBeSourceFile = new FileInfo(sourceFile);
            if (!supposedToBeSourceFile.Exists)
            {
                // Thrown before any temp file is created or lock taken, so there is nothing to
                // clean up.
                throw new FileNotFoundException(Resources.DatabaseFileNotFound, supposedToBeSourceFile.FullName);
            }

            // GetTempFileName already creates an empty file, which is why the copy below must
            // allow overwriting.
            var tempWorkingFile = new FileInfo(Path.GetTempFileName());
            // Only a label for feedback messages, not a path on disk.
            var upgradeWorkingDoneFilepath = $@"Working copy of {supposedToBeSourceFile.FullName}";
            supposedToBeSourceFile.CopyTo(tempWorkingFile.FullName, true);

            SafeFeedBack(new UpgradeStepInfo(UpgradeStep.CopyToWorkingTempFile, supposedToBeSourceFile.FullName));
            // The lock is taken after copying, and keeps the source from being changed by others
            // until the upgraded copy replaces it.
            _sourceDbLock = new ExclusiveFileLock(supposedToBeSourceFile);
            _sourceDbLock.Lock();
            DbUpgradeResult myResult = new DbUpgradeResult() { StartedOn = startUpgrade };

            ConnectionString connStrVer_6_x = DefaultConnection(tempWorkingFile.FullName);

            // Open and verify the file if necessary
            try
            {
                // is this the current LiteDb encryption format? Then there'll be no upgrade required
                SafeFeedBack(new UpgradeStepInfo(UpgradeStep.CheckForUpgradeRequirement, tempWorkingFile.FullName, upgradeWorkingDoneFilepath));
                // Opening and immediately closing is the whole test: if the copy opens with the
                // default password, no upgrade is needed, the source stays untouched and the copy
                // is discarded.
                using (var _ = new LiteDatabase(connStrVer_6_x)) { }
                _sourceDbLock.Dispose();
                _sourceDbLock = null;
                tempWorkingFile.Delete();
                myResult.Duration = DateTime.Now.Subtract(startUpgrade);
                myResult.Result = UpgradeDatabaseResults.AlreadyUpgraded;
                return myResult;
            }
            catch (global::LiteDB.LiteException ex2)
            {
                // those are the exceptions you'd expect from wrong repositories or wrong parameters.
                if (!string.Equals(ex2.Message, Resources.FileNotEncryptedExMsg, StringComparison.InvariantCultureIgnoreCase))
                {
                    _sourceDbLock.Unlock();
                    tempWorkingFile.Delete();
                    _eva.GetEvent<InsertInfoEvent>().Publish(
                        new LogInformation()
                        {
                            Details = "Expecting " + Resources.FileNotEncryptedExMsg + " " + supposedToBeSourceFile.FullName,
                            Title = ex2.Message
                        });
                    myResult.Duration = DateTime.Now.Subtract(startUpgrade);
                    myResult.Result = UpgradeDatabaseResults.WrongFormat;
                    return myResult;
                }

                // Let's upgrade the repository
                SafeFeedBack(new UpgradeStepInfo(UpgradeStep.UpgradeProcess, tempWorkingFile.FullName, upgradeWorkingDoneFilepath));

                // Times the upgrade step alone; startUpgrade times the whole call.
                DateTime ctOnUpgrade = DateTime.Now;
                if (!TryUpgrade(tempWorkingFile, out LiteDatabase upgradedDb, out Exception ex3))
                {
                    _sourceDbLock.Unlock();
                    tempWorkingFile.Delete();
                    _eva.GetEvent<InsertInfoEvent>().Publish(
                        new LogInformation()
                        {
                            Details = Resources.FailedToUpgradeRepo + " Working file: [" + tempWorkingFile.FullName + "] Source[" + supposedToBeSourceFile.FullName + "]",
                            Title = ex3.Message
                        });
                    myResult.Result = UpgradeDatabaseResults.WrongFormat;
                    myResult.Duration = DateTime.Now.Subtract(startUpgrade);
                    return myResult;
                }

                // Flushes the upgrade's log into the data file before the rebuild starts.
                upgradedDb.Checkpoint();
                SafeFeedBack(new UpgradeStepInfo(UpgradeStep.UpgradeProcessCompleted, tempWorkingFile.FullName, upgradeWorkingDoneFilepath, DateTime.Now.Subtract(ctOnUpgrade)));

                // Let's rebuild the upgraded DB
                SafeFeedBack(new UpgradeStepInfo(UpgradeStep.RebuildUpgradeProcess, tempWorkingFile.FullName, upgradeWorkingDoneFilepath));
                try
                {
                // Disposing here closes the Direct connection so the file can be reopened for
                // verification below.
                using (upgradedDb)
                {
                    // Do this step only on working file copy, as it may take a while.
                    // i.e. not on the actual repository which is the worst case as 
                    // the database can't be used normally(satisfactorily) anyway.
                    DateTime ctOnRebuild = DateTime.Now;
                    // Rebuilding with the default password is what lets the verification below
                    // open the file through DefaultConnection.
                    var rebuildOptions = new RebuildOptions
                    {
                        Password = Resources.DefaultPassword
                    };
                    upgradedDb.Rebuild(rebuildOptions);
                    upgradedDb.Checkpoint();
                    var spentOnRebuild = DateTime.Now.Subtract(ctOnRebuild);
                    SafeFeedBack(new UpgradeStepInfo(UpgradeStep.RebuildUpgradeProcessCompleted, tempWorkingFile.FullName, upgradeWorkingDoneFilepath, spentOnRebuild));
                }

                SafeFeedBack(new UpgradeStepInfo(UpgradeStep.VerifyUpgradedFile, tempWorkingFile.FullName, upgradeWorkingDoneFilepath));

                // Open post-upgraded version of temp file
                using (var upgradVerifyingDb = new LiteDatabase(DefaultConnection(tempWorkingFile.FullName)))
                {
                    // verify decent engine version info (the upgrade process doesn't provide meaningful exceptions if not)
                    var resultingSpecialCollection = upgradVerifyingDb
                        .GetCollection("$database", BsonAutoId.ObjectId)
                        .FindAll()
                        .First();
                    // A missing engine key passes verification; only a present value that differs
                    // from the expected version fails it.
                    if (resultingSpecialCollection.TryGetValue("engine", out BsonValue engineValue))
                    {
                        // Compared case-insensitively against the stored version string.
                        if (!string.Equals(engineValue.RawValue.ToString(), Resources.v5_0_14_VersionInfo, StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new InvalidOperationException(
                                string.Format(
                                    Resources.UpgradeNotAppliedExMsg,
                                    tempWorkingFile.FullName, "engine", Resources.v5_0_14_VersionInfo));
                        }
                    }
                }
                }
                catch
                {
                    // Any failure in rebuild or verification, including First finding no document,
                    // leaves the source unlocked and the copy deleted before the original
                    // exception is rethrown.
                    _sourceDbLock.Unlock();
                    tempWorkingFile.Delete();
                    throw;
                }

                // so far so good, so back up the original file and
                // copy the upgraded file to its original path with a copy-overwriting(!) action.

                _sourceDbLock.Dispose();
                // The lock must be released before the source is copied to the backup and
                // overwritten.
                _sourceDbLock = null;
                var backupFilename = ToBackUpName(supposedToBeSourceFile.FullName);
                // The backup is written before the overwrite, so the original survives if the
                // later copy fails.
                supposedToBeSourceFile.CopyTo(backupFilename, true);
                tempWorkingFile.CopyTo(supposedToBeSourceFile.FullName, true);
                tempWorkingFile.Delete();
                myResult.BackupFilePath = new FileInfo(backupFilename);
                SafeFeedBack(new UpgradeStepInfo(UpgradeStep.CopyToOriginalSource, tempWorkingFile.FullName));
            }

            // Reached only through the upgrade path; the already-upgraded and wrong-format cases
            // return earlier.
            myResult.Result = UpgradeDatabaseResults.Success;
            myResult.Duration = DateTime.Now.Subtract(startUpgrade);
            return myResult;
        }

        /// <summary>
        /// Provide a backup filename.
        /// Only used in the above upgraded successful scenario.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string ToBackUpName(string filePath)
        {
            // Example: "C:\data\repo.db" gives "C:\data\repo-se8backup.db"; if that exists,
            // "repo-se8backup-1.db", then "-2" and so on. A path with no extension,
            // "C:\data\repo", gets ".db" appended: "C:\data\repo-se8backup.db".
            var extension = Path.GetExtension(filePath);
            var backupName = string.Empty;
            int count;
            if (string.IsNullOrEmpty(extension))
            {
                backupName = $@"{filePath}-se8backup.db";
            }
            else
            {
                // GetExtension includes the dot, so this strips ".db" including the dot and the
                // extension is re-added after the suffix.
                var baseName = filePath.Substring(0, filePath.Length - extension.Length);
                backupName = $@"{baseName}-se8backup{extension}";
            }

            // Make sure the backup doesn't already exist,
            // with names such as.... .{filePath}-se8backup-*.db
            if (!File.Exists(backupName))
                return backupName;
            else
            {
                // Numbering starts at 1 only when the unnumbered name is taken.
                count = 1;
            }

            if (string.IsNullOrEmpty(extension))
            {
                // Loops with no upper bound until an unused numbered name is found; each
                // File.Exists check hits the disk.
                while (true)
                {
                    string backupCountName = $@"{filePath}-se8backup-{count++}.db";
                    if (!File.Exists(backupCountName))
                        return backupCountName;
                }
            };

            var noExtensionName = filePath.Substring(0, filePath.Length - extension.Length);
            while (true)
            {
                string backupCountName = $@"{noExtensionName}-se8backup-{count++}{extension}";
                if (!File.Exists(backupCountName))
                    return backupCountName;
            }
        }

        /// <summary>
        /// Direct mode opens the file for this process alone; every open of the working copy in
        /// Upgrade goes through this password connection or TryUpgrade.
        /// </summary>
        public ConnectionString DefaultConnection(string filePath) => new ConnectionString()
        {
            Filename = filePath,
            Password = Resources.DefaultPassword,
            Connection = ConnectionType.Direct
        };

        /// <summary>
        /// Same file and password as DefaultConnection but in Shared mode, which LiteDB coordinates
        /// across processes.
        /// </summary>
        public ConnectionString QuickDefaultConnection(string filePath) => new ConnectionString()
        {
            Filename = filePath,
            Password = Resources.DefaultPassword,
            Connection = ConnectionType.Shared
        };
    }
}
