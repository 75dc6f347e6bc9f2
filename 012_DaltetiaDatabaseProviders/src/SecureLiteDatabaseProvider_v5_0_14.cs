/*
 * Opens, creates and rebuilds password-protected LiteDB databases and turns LiteDB failures into
 * the application's own exceptions. Open, OpenCreate and Create all go through
 * OpenWithLockRecovery, which runs lock cleanup before a first attempt and, on a lock-like
 * failure, warns, waits, cleans up and tries once more. OpenCreate and Create delete a leftover
 * write-ahead log before LiteDB creates the file. File details are added to thrown exceptions when
 * an export factory was injected.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using Daltetia.Diagnostics;
using Daltetia.Database.Providers.Properties;

using LiteDB;
using LiteDB.Engine;
using Prism.Events;

namespace Daltetia.Database.Providers
{
    [Export(typeof(ISecureLiteDatabaseProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SecureLiteDatabaseProvider_v5_0_14 :
        ISecureLiteDatabaseProvider
    {
        private readonly ExportFactory<IAppendFileInfoToExceptionDataProvider> _appendFileInfoFactory;
        private readonly IDatabaseLockRecoveryService _lockRecoveryService;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Used only as exception data; the code itself always makes exactly one retry.
        /// </summary>
        private const int MaxRetryAttempts = 1;
        private const int RetryDelayMs = 500;

        /// <summary>
        /// Leaves all three dependencies null; every use of them is null-checked or
        /// null-conditional, so this instance works without lock cleanup, warnings or file details.
        /// </summary>
        public SecureLiteDatabaseProvider_v5_0_14()
        {

        }

        [ImportingConstructor]
        public SecureLiteDatabaseProvider_v5_0_14(
            ExportFactory<IAppendFileInfoToExceptionDataProvider> appendFileInfoFactory,
            IDatabaseLockRecoveryService lockRecoveryService,
            IEventAggregator eventAggregator)
        {
            _appendFileInfoFactory = appendFileInfoFactory;
            _lockRecoveryService = lockRecoveryService;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Every database uses this one connection string, so all files share the resource password
        /// and changing it stops existing files from opening.
        /// </summary>
        internal ConnectionString DefaultConnection(string filePath)
        {
            return new ConnectionString()
            {
                Filename = filePath,
                Password = Properties.Resources.DefaultPassword,
                Connection = ConnectionType.Direct,
            };
        }

        private LiteDB.ILiteDatabase OpenWithLockRecovery(ConnectionString connString, FileInfo fileInfo)
        {
            // Cleanup also runs before the first attempt, so lock files left by an exited process
            // are cleared without a failed open first.
            TryCleanupStaleLockFiles(fileInfo);

            try
            {
                return new LiteDatabase(connString);
            }
            catch (IOException ioEx)
            {
                // Any IOException is retried; LiteExceptions that fail the lock test propagate
                // unchanged so Open can classify them.
                return RetryOnceAfterCleanup(connString, fileInfo, ioEx);
            }
            catch (LiteException ex) when (IsLockOrTimeoutException(ex))
            {
                return RetryOnceAfterCleanup(connString, fileInfo, ex);
            }
        }

        private LiteDB.ILiteDatabase RetryOnceAfterCleanup(ConnectionString connString, FileInfo fileInfo, Exception firstException)
        {
            // Published before the wait, so listeners learn of the first failure even when the
            // retry succeeds.
            _eventAggregator?.GetEvent<InsertWarningEvent>().Publish(new LogInformation
            {
                Title = "Database Open Failed — Retrying",
                Details = $"First attempt failed: {firstException.Message}. Retrying after lock cleanup..."
            });

            // Blocks the calling thread for RetryDelayMs to give another process time to release
            // the file.
            Thread.Sleep(RetryDelayMs);
            TryCleanupStaleLockFiles(fileInfo);

            LiteDatabase db;
            try
            {
                db = new LiteDatabase(connString);
            }
            catch (Exception retryEx)
            {
                // Any second failure, whatever its type, becomes an IOException wrapping the retry
                // error; Open does not catch IOException, so its encryption and format mapping
                // does not apply after a retry.
                var ioEx = new IOException(
                    $"Unable to open database '{fileInfo.FullName}'. " +
                    $"The database may be locked by another process. " +
                    $"Please close any other instances of the application and try again.",
                    retryEx);
                ioEx.Data["FilePath"] = fileInfo.FullName;
                ioEx.Data["MaxRetryAttempts"] = MaxRetryAttempts;
                ioEx.Data["RetryDelayMs"] = RetryDelayMs;
                throw ioEx;
            }

            return db;
        }

        /// <summary>
        /// Matches case-insensitively anywhere in the message, so "LOCKED" or "Timeout" qualifies;
        /// a message with neither word is not retried.
        /// </summary>
        private static bool IsLockOrTimeoutException(LiteException ex)
        {
            return ex.Message.IndexOf("locked", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   ex.Message.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void TryCleanupStaleLockFiles(FileInfo dbFileInfo)
        {
            // FileInfo caches Exists until Refresh, so in Create the false read before the file
            // existed makes cleanup skip on both attempts.
            if (dbFileInfo == null || !dbFileInfo.Exists)
                return;

            try
            {
                // The service's result is ignored and its failure only published, so cleanup never
                // prevents the open attempt that follows.
                _lockRecoveryService?.CleanupLocksForDatabase(dbFileInfo.FullName);
            }
            catch (Exception ex)
            {
                _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Title = "Lock File Cleanup Failed",
                    Details = ex.Message,
                    Exception = ex
                });
            }
        }

        public LiteDB.ILiteDatabase Open(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException(
                    Resources.DatabaseFileNotFound,
                    fileInfo.FullName);
            }
            // A zero-byte file is rejected with no inner exception; only OpenCreate turns such a
            // file into a new database.
            if (fileInfo.Length == 0)
            {
                throw NotSupported(filePath, fileInfo, null);
            }

            var connString = DefaultConnection(filePath);
            try
            {
                return OpenWithLockRecovery(connString, fileInfo);
            }
            catch (LiteException liteEx)
            {
                // An exact, case-insensitive match with the resource message marks an unencrypted
                // file and becomes a FormatException; every other LiteException becomes
                // RepositoryNotSupportedException.
                if (string.Equals(liteEx.Message,
                    Resources.FileNotEncryptedExMsg, StringComparison.InvariantCultureIgnoreCase))
                {
                    var ectypted = new FormatException(Resources.ExpectingEncryptedDatabase);
                    AppendFileInfo(fileInfo, ectypted);
                    throw ectypted;
                }

                else
                {
                    throw NotSupported(filePath, fileInfo, liteEx);
                }
            }
            catch (InvalidOperationException ioEx)
                when (IsEmptyPageSequenceFailure(ioEx))
            {
                // Only an InvalidOperationException traced to LiteEngine's constructor is mapped;
                // any other propagates unchanged.
                throw NotSupported(filePath, fileInfo, ioEx);
            }
        }

        /// <summary>
        /// True when the exception is a plain
        /// <see cref="InvalidOperationException"/> raised from
        /// <c>LiteEngine</c>'s constructor while the database file is opened.
        /// The check keys on the frame the exception is thrown from
        /// (<c>LiteEngine..ctor</c>) and refuses to match subclasses, so an
        /// unrelated <see cref="InvalidOperationException"/> with a
        /// different origin is not misclassified.
        /// </summary>
        internal static bool IsEmptyPageSequenceFailure(InvalidOperationException ex)
        {
            // The exact-type test rejects derived exceptions such as ObjectDisposedException.
            if (ex.GetType() != typeof(InvalidOperationException))
                return false;

            var frames = new StackTrace(ex).GetFrames();
            if (frames == null)
                return false;

            // Every frame is scanned, not only the throwing one, so an exception thrown in a
            // method that the LiteEngine constructor called also matches.
            foreach (var frame in frames)
            {
                var origin = frame.GetMethod();
                if (origin != null
                    && origin.IsConstructor
                    && origin.DeclaringType == typeof(LiteEngine))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns rather than throws, so callers write throw NotSupported(...) and the branch
        /// visibly ends.
        /// </summary>
        private RepositoryNotSupportedException NotSupported(
            string filePath, FileInfo fileInfo, Exception innerException)
        {
            var ex = new RepositoryNotSupportedException(
                    Properties.Resources.UnknownRepoFormat, filePath, innerException);

            AppendFileInfo(fileInfo, ex);

            return ex;
        }
        /// <summary>
        /// A fresh export is created and disposed per call; with no factory the exception goes out
        /// without file details.
        /// </summary>
        private void AppendFileInfo(FileInfo fileInfo, Exception ex)
        {
            if (_appendFileInfoFactory == null)
                return;

            using (ExportLifetimeContext<IAppendFileInfoToExceptionDataProvider> context =
                _appendFileInfoFactory.CreateExport())
            {
                context.Value.Append(fileInfo, ex, "file");
            }
        }
        private void AppendTo(FileInfo fileInfo, Exception ex)
        {
            try
            {
                fileInfo.Refresh();
                ex.Data.Add(Resources.FilepathExceptionDataKey, fileInfo.FullName);
                ex.Data.Add(Resources.FileExistsExceptionDataKey, fileInfo.Exists);
                if (fileInfo.Exists)
                {
                    ex.Data.Add(Resources.FileSizeExceptionDataKey, fileInfo.Length);
                    ex.Data.Add(Resources.FileAttributesExceptionDataKey, fileInfo.Attributes);
                    ex.Data.Add(Resources.FileIsReadOnlyExceptionDataKey, fileInfo.IsReadOnly);
                    ex.Data.Add(Resources.FileCreationTimeExceptionDataKey, fileInfo.CreationTime);
                    ex.Data.Add(Resources.FileLastWriteTimeExceptionDataKey, fileInfo.LastWriteTime);
                    ex.Data.Add(Resources.FileLastAccessTimeExceptionDataKey, fileInfo.LastAccessTime);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A non-empty file goes through Open; otherwise a database is created. For example, a
        /// 0-byte data.db is deleted, then data-log.db if present, and LiteDB creates data.db anew.
        /// </summary>
        public LiteDB.ILiteDatabase OpenCreate(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            if (fileInfo.Exists)
            {
                if (fileInfo.Length > 0L)
                {
                    return Open(fileInfo.FullName);
                }

                // Zero-byte file: clear it, then fall through so a fresh
                // database is created.
                TryDeleteBeforeCreate(fileInfo.FullName, "empty database file");
                // Drops the cached Exists and Length so later checks see the file as deleted.
                fileInfo.Refresh();
            }

            DeleteStaleLogFile(fileInfo);

            // LiteDB creates the file when it does not exist
            var connString = DefaultConnection(filePath);

            return OpenWithLockRecovery(connString, fileInfo);
        }

        /// <summary>
        /// Example: C:\Data\store.db gives C:\Data\store-log.db; a null directory is treated as
        /// empty.
        /// </summary>
        internal static string GetLogFilePath(string dbFilePath)
        {
            return Path.Combine(
                Path.GetDirectoryName(dbFilePath) ?? string.Empty,
                Path.GetFileNameWithoutExtension(dbFilePath) + "-log" + Path.GetExtension(dbFilePath));
        }

        /// <summary>
        /// Removes a write-ahead log left behind next to the database file,
        /// so a stale log never survives a database re-create.
        /// </summary>
        private void DeleteStaleLogFile(FileInfo dbFileInfo)
        {
            TryDeleteBeforeCreate(
                GetLogFilePath(dbFileInfo.FullName), "stale write-ahead log");
        }

        /// <summary>
        /// Best-effort deletion of a leftover file before the database is
        /// re-created. Deletion failure is logged, not surfaced, because the
        /// open right after this call is the real verdict.
        /// </summary>
        private void TryDeleteBeforeCreate(string path, string description)
        {
            if (!File.Exists(path))
                return;

            try
            {
                File.Delete(path);
            }
            catch (Exception ex) when (ex is IOException
                || ex is UnauthorizedAccessException)
            {
                // Only IOException and UnauthorizedAccessException become a warning; any other
                // exception escapes and aborts the create.
                _eventAggregator?.GetEvent<InsertWarningEvent>().Publish(new LogInformation
                {
                    Title = "Leftover File Cleanup Failed",
                    Details =
                        $"Could not delete the {description} '{path}': " +
                        $"{ex.Message}. Continuing; if the file is still in " +
                        $"use, the open reports it.",
                });
            }
        }

        /// <summary>
        /// Throws ArgumentException for any existing path, even an empty file; OpenCreate handles
        /// reuse.
        /// </summary>
        public LiteDB.ILiteDatabase Create(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            if (fileInfo.Exists)
            {
                throw new ArgumentException(Resources.FileAlreadyExistsExMsg, nameof(filePath));
            }

            DeleteStaleLogFile(fileInfo);

            // LiteDB creates the file when it does not exist
            var connString = DefaultConnection(filePath);

            return OpenWithLockRecovery(connString, fileInfo);
        }

        /// <summary>
        /// The rebuild keeps the default password so DefaultConnection can still open the file; the
        /// checkpoint then writes log pages into the data file.
        /// </summary>
        public void Rebuild(LiteDB.ILiteDatabase db)
        {
            var engineOpts = new RebuildOptions
            {
                // MUST be password protected
                Password = Resources.DefaultPassword
            };
            db.Rebuild(engineOpts);
            db.Checkpoint();
        }
    }
}
