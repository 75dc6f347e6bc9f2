/*
 * Upgrades preset library database files in the common and per-user application data folders.
 * Execute must receive a null context. It scans each existing source folder, passes every fetched
 * file to an upgrade provider and moves the file by result: upgraded files go to the matching
 * destination folder with their backup moved into a "backups" subfolder, wrong-format files go
 * into "unsupported", and already-upgraded files go to the destination. Successful and unsupported
 * moves are appended to _rollBackFiles, which Rollback walks afterwards, so Execute must run
 * before Rollback. A file-naming export lives only for the duration of Execute and picks each
 * target name from the files already present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Daltetia.Database;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Prism.Events;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers.DatabaseUpdates
{
    /// <summary>
    /// Undo record for one moved file: on rollback, AlteredDb is deleted when set, and Backup is
    /// copied over OriginalFilePath.
    /// </summary>
    internal sealed class UpdateStep1RollBackFiles
    {
        public FileInfo Backup { get; }

        public string OriginalFilePath { get; }

        public FileInfo AlteredDb { get; }


        public UpdateStep1RollBackFiles(FileInfo alteredDb, FileInfo backupInfo, string originalFilePath)
        {
            AlteredDb = alteredDb;
            Backup = backupInfo;
            OriginalFilePath = originalFilePath;
        }

        /// <summary>
        /// Used for wrong-format files, where the file moved into the unsupported folder is itself
        /// the copy restored to the original path.
        /// </summary>
        public UpdateStep1RollBackFiles(FileInfo backupInfo, string originalFilePath)
        {
            AlteredDb = null;
            Backup = backupInfo;
            OriginalFilePath = originalFilePath;
        }
    }

    /// <summary>
    /// Context created by step 1 and returned for later steps; WorkingFiles starts as an empty
    /// list.
    /// </summary>
    internal sealed class UpdateStepsContext : AggregatedUpdateContextBase
    {
        public UpdateStepsContext()
        {
            WorkingFiles = new List<string>();
        }

        public List<string> WorkingFiles { get; }

    }


	/// <summary>
	/// NonShared gives each import its own instance, so the rollback list and the one-time warning
	/// flag cover a single upgrade run.
	/// </summary>
	[ExportDatabaseUpdateStep(1, TargetRepository.DriveDb, "Upgrade Beta Databases to latest v5.014 or database")]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DbUpgradeStep1_BetaDbs_to_LiteDbEngine5_0_14 : IDatabaseUpdateStepProvider
	{
		private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _dbFormatUpgraderFactory;
        private readonly ExportFactory<FileNamingStrategyProvider> _fileNamingAutoFactory;

        private readonly InsertInfoEvent _progress;
        private readonly InsertExceptionEvent _exceptionEvnt;
        private readonly WarningEvent _outputViewEvnt;
        private readonly IReadOnlyCollection<IDriveModuleLibraryFolderInfo> _destinationFolders;
        private ExportLifetimeContext<FileNamingStrategyProvider> _fileNaming;

        /// <summary>
        /// Filled by Execute in processing order and read by Rollback; it stays null until Execute
        /// reaches its initialisation.
        /// </summary>
        List<UpdateStep1RollBackFiles> _rollBackFiles;
        /// <summary>
        /// Set on the first unsupported file so that the warning is published at most once per
        /// instance.
        /// </summary>
        private bool _notSupportedNotified = false;
        private DirectoryInfo _backUpFolder;
        private DirectoryInfo _unsupportedRepoFolder;


        [ImportingConstructor]
        public DbUpgradeStep1_BetaDbs_to_LiteDbEngine5_0_14(ExportFactory<IDriveModuleLibraryFoldersProvider> currentFoldersFac, 
            ExportFactory<IUpgradeDatabaseFormatProvider> dbFormatUpgradeFactory,
	        ExportFactory<FileNamingStrategyProvider> fileNamingAutoFactory,
			IEventAggregator eva)
		{
		    // The folder provider export is disposed right after reading; only the returned
		    // collection is kept, and it is later matched by FolderType.
		    using (var ctx = currentFoldersFac.CreateExport())
		    {
		        _destinationFolders = ctx.Value.Create();
		    }

			_dbFormatUpgraderFactory = dbFormatUpgradeFactory;
            _fileNamingAutoFactory = fileNamingAutoFactory;
            _progress = eva.GetEvent<InsertInfoEvent>();
			_exceptionEvnt = eva.GetEvent<InsertExceptionEvent>();
            _outputViewEvnt = eva.GetEvent<WarningEvent>();

		}

        private void WriteToLog(string value)
            => _progress.Publish(new LogInformation {Title = "DB Upgrade", Details = value});

        /// <summary>
        /// Passed to the upgrader as its progress callback; for example, a step taking 1.5 s on
        /// a.db logs the details "file: [a.db]  1.5s".
        /// </summary>
        private void WriteToLog(UpgradeStepInfo info)
            => _progress.Publish(new LogInformation {Timestamp = info.TimeStamp, Title = $"{info.Step}", Details = $"file: [{info.Filename}]  {info.Duration.TotalSeconds}s"});

        /// <summary>
        /// Creates the folder when it is missing and returns the DirectoryInfo either way, so
        /// callers can move files into it.
        /// </summary>
        private DirectoryInfo InitFolder(string path)
        {
            var di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                Directory.CreateDirectory(di.FullName);
            }
            return di;
        }

		/// <summary>
		/// Step 1 must receive a null context and it throws if one is passed in. The new ctx is
		/// built and returned for later steps.
		/// </summary>
		public AggregatedUpdateContextBase Execute(AggregatedUpdateContextBase context)
		{
		    // The check sits before the try, so a non-null context throws without publishing the
		    // warning and exception events in the catch.
		    var ctx = context == null ? new UpdateStepsContext() : throw new UpdateStepException("Context is always created by first step");
			
            try
            {
                // Created per run and disposed in the finally; MoveTo and MoveToUnsuportedFolder
                // depend on it being set here first.
                _fileNaming = _fileNamingAutoFactory.CreateExport();
                var candidateFolders = Create();
                _rollBackFiles = new List<UpdateStep1RollBackFiles>();
                var provider = new FetchRepositoryFileInfosProvider();
			    foreach (var sourceFolder in candidateFolders)
			    {
			        // Source folders that do not exist are skipped entirely, so no backups or
			        // unsupported subfolders are created for them.
			        if (sourceFolder.Directory.Exists)
			        {

                        var upgradeFiles = provider.Fetch(sourceFolder.Directory, new[] { "*-log*.db", "*-temp*.db", "*-backup*.db", "*-se8backup*.db" });
			            // Reassigned per source folder, so later moves target the current folder's
			            // subfolders; both are created even when nothing is fetched.
			            _backUpFolder = InitFolder(Path.Combine(sourceFolder.Directory.FullName, "backups"));
			            _unsupportedRepoFolder = InitFolder(Path.Combine(sourceFolder.Directory.FullName, "unsupported"));
			            if (upgradeFiles.Any())
			            {
                            // First throws if no destination has the same special-folder type, and
                            // the catch below wraps that in UpdateStepException.
                            var destinationFolder = _destinationFolders.First(i => i.FolderType == sourceFolder.FolderType).Directory;
                            WriteToLog(String.Format(Resources.FileCountToUpgrade,upgradeFiles.Count));

                            // The upgrader's export is disposed after the last file of this folder
                            // is handled.
                            using (var dbUpgrader = _dbFormatUpgraderFactory.CreateExport())
                            {
                                foreach (var file in upgradeFiles)
                                {
			                        var upgradeResult = dbUpgrader.Value.Upgrade(file.FullName, WriteToLog);
                                    switch (upgradeResult.Result)
			                        {
                                        case UpgradeDatabaseResults.Success:
                                            // The original path is captured before the move
                                            // because FileInfo.MoveTo updates the instance to its
                                            // new location.
                                            var originalFilePath = file.FullName;
                                            var movedFile = MoveTo(file, destinationFolder);
                                            var movedFiletoBack = MoveTo(upgradeResult.BackupFilePath, _backUpFolder);
                                            _rollBackFiles.Add(new UpdateStep1RollBackFiles(new FileInfo(movedFile), new FileInfo(movedFiletoBack), originalFilePath));
			                                break;
                                        case UpgradeDatabaseResults.WrongFormat:
                                            MoveToUnsuportedFolder(file);
                                            break;
                                        // Already-upgraded files are moved without a rollback
                                        // record, so Rollback leaves them in the destination.
                                        case UpgradeDatabaseResults.AlreadyUpgraded:
                                            MoveTo(file, destinationFolder);
			                                break;
			                            // Any other result throws; the catch reports it and
			                            // rethrows it as UpdateStepException, leaving earlier
			                            // moves recorded for Rollback.
			                            default:
			                                throw new InvalidOperationException();
			                        }
                                }
                            }
                        }
			        }
			    }
			}
            catch (Exception ex)
            {
                // Failures publish a user warning, a log entry and the exception before rethrowing
                // wrapped, so callers still see the step fail.
                _outputViewEvnt.Publish(new WarningEventInfo { Title = "Preset Library Update", Message = "Preset library Updater failed to complete.  Please contact technical support for more help." });
                WriteToLog(String.Format(Resources.UpgradeStepFailed, ex.Message));
                _exceptionEvnt.Publish(new LogExceptionInfo { Details = "DB Upgrade failed", Exception = ex, Title = ex.Message });
                throw new UpdateStepException("Unexpected exception occurred", ex);
            }
            finally
            {
                _fileNaming.Dispose(); 
            }
			return ctx;
		}

	    public AggregatedUpdateContextBase Rollback(AggregatedUpdateContextBase context)
	    {
	        // Does nothing when no file was recorded; the context is returned unchanged either
	        // way.
	        if (_rollBackFiles.Count > 0)
	        {
                
                WriteToLog(Resources.RollbackStarted);
                foreach (var roll in _rollBackFiles)
                {
                    // Null for unsupported-folder records, which only need the copy back.
                    if (roll.AlteredDb != null)
                    {
                        WriteToLog(string.Format(Resources.DeletingFile,roll.AlteredDb.FullName));
                        roll.AlteredDb.Delete();
                        WriteToLog(string.Format(Resources.DeletedFile, roll.AlteredDb.FullName));
                    }

                    WriteToLog(String.Format(Resources.CopyingFile, roll.Backup.FullName, roll.OriginalFilePath));
                    // Copies with overwrite, so an existing file at the original path is replaced;
                    // the backup itself stays where it is.
                    roll.Backup.CopyTo(roll.OriginalFilePath, true);
	                WriteToLog(String.Format(Resources.CopiedFile, roll.Backup.FullName, roll.OriginalFilePath));
                }
                WriteToLog(Resources.RollbackCompleted);
	        }
	        return context;
	    }

        string MoveTo(FileInfo sourceFile, DirectoryInfo destinationFolder)
        {
	        // Lists the destination's top-level files on every call so the naming strategy sees
	        // files moved earlier in the same run.
	        var fileName = _fileNaming.Value.NextName(destinationFolder.EnumerateFiles("*", SearchOption.TopDirectoryOnly).ToList(), sourceFile.Name);
            var moveTo = Path.Combine(destinationFolder.FullName, fileName);
            WriteToLog(String.Format(Resources.MovingFile, sourceFile.FullName, moveTo));
            sourceFile.MoveTo(moveTo);
            return moveTo;
        }
        void MoveToUnsuportedFolder(FileInfo sourceFile)
        {
            var fileName = _fileNaming.Value.NextName(_unsupportedRepoFolder.EnumerateFiles("*", SearchOption.TopDirectoryOnly).ToList(), sourceFile.Name);
            var moveTo = Path.Combine(_unsupportedRepoFolder.FullName,fileName);
            var originalFilePath = sourceFile.FullName;
            WriteToLog(String.Format(Resources.MovingFile, sourceFile.FullName, moveTo));
            sourceFile.MoveTo(moveTo);
            // Recorded with AlteredDb null and the moved file as Backup, so Rollback copies it
            // back to where it was found.
            _rollBackFiles.Add(new UpdateStep1RollBackFiles(new FileInfo(moveTo), originalFilePath));
            if (!_notSupportedNotified)
            {
                _notSupportedNotified = true;
                _outputViewEvnt.Publish(new WarningEventInfo { Title = "Preset Library Update", Message = "Some Preset libraries could not be updated.  Please contact technical support for more help." });
            }
        }
        /// <summary>
        /// Builds the two source folders, common application data first and then per-user, each
        /// with the same library subpath appended.
        /// </summary>
        private IReadOnlyCollection<IDriveModuleLibraryFolderInfo> Create()
        {
            var folderTypes = new[]
            {
                Environment.SpecialFolder.CommonApplicationData,
                Environment.SpecialFolder.ApplicationData,
            };

            var folders = new List<DriveModuleLibraryFolderInfo>();
            foreach (var folder in folderTypes)
            {
                var dir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(folder), "System Engineer", "Preset Libraries"));
                folders.Add(new DriveModuleLibraryFolderInfo {Directory = dir, FolderType = folder});
            }

            return folders.AsReadOnly();
        }

        private class DriveModuleLibraryFolderInfo : IDriveModuleLibraryFolderInfo
        {
            public DriveModuleLibraryFolderInfo()
            {
            }

            public DirectoryInfo Directory { get; internal set; }

            public Environment.SpecialFolder FolderType { get; internal set; }
        }

	}
}
