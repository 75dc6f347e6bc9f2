using LiteDB;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using Daltetia.Database.Providers.Properties;
using Daltetia.Diagnostics;
using Prism.Events;

namespace Daltetia.Database.Providers
{
    /// <summary>
    /// The implementation for opening secure (encrypted) LiteDB instances.
    /// Opening a LiteDB that is not a secure LiteDb throws a <see cref="FormatException"/>.
    /// 
    /// Automatically cleans up stale lock files and retries once on lock failure.
    /// </summary>
    [Export(typeof(ISecureLiteDatabaseProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SecureLiteDatabaseProvider_v5_0_14 : ISecureLiteDatabaseProvider
    {
        private readonly ExportFactory<IAppendFileInfoToExceptionDataProvider> _appendFileInfoFactory;
        private readonly IDatabaseLockRecoveryService _lockRecoveryService;
        private readonly IEventAggregator _eventAggregator;
        
        // Retry configuration for database operations
        private const int MaxRetryAttempts = 1;  // Single retry
        /// <summary>
        /// Both the attempt count and the delay are only reported in the final exception data; the
        /// code always retries exactly once.
        /// </summary>
        private const int RetryDelayMs = 500;    // Wait before retry

        /// <summary>
        /// Creates a provider without lock recovery or event aggregation.
        /// </summary>
        public SecureLiteDatabaseProvider_v5_0_14() { }

        /// <summary>
        /// MEF uses this constructor, so lock recovery and logging are active only in composed
        /// instances.
        /// </summary>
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

        internal ConnectionString DefaultConnection(string filePath)
        {
            return new ConnectionString
            {
                Filename = filePath,
                Password = Resources.DefaultPassword,
                Connection = ConnectionType.Direct
            };
        }

        /// <summary>
        /// Opens a LiteDB connection with automatic lock cleanup and single retry on failure.
        /// </summary>
        private ILiteDatabase OpenWithLockRecovery(ConnectionString connString, System.IO.FileInfo fileInfo)
        {
            // First, try to cleanup any stale locks before attempting to open
            TryCleanupStaleLockFiles(fileInfo);
            
            try
            {
                // Any IOException gets a retry, but a LiteException gets one only when its message
                // mentions locking or a timeout.
                return new LiteDatabase(connString);
            }
            catch (System.IO.IOException ioEx)
            {
                // Lock issue - try once more after cleanup
                return RetryOnceAfterCleanup(connString, fileInfo, ioEx);
            }
            catch (LiteException liteEx) when (IsLockOrTimeoutException(liteEx))
            {
                // Lock or timeout issue - try once more after cleanup
                return RetryOnceAfterCleanup(connString, fileInfo, liteEx);
            }
        }

        /// <summary>
        /// Retries database opening once after cleaning up stale locks.
        /// </summary>
        private ILiteDatabase RetryOnceAfterCleanup(ConnectionString connString, FileInfo fileInfo, Exception firstException)
        {
            // Log through event aggregator if available
            _eventAggregator?.GetEvent<InsertExceptionEvent>()
                .Publish(new LogExceptionInfo
                {
                    Title = "Database Open Failed — Retrying",
                    Details = $"First attempt failed: {firstException.Message}. Retrying after lock cleanup...",
                    Exception = firstException
                });

            // Blocks the calling thread for 500 ms, including when that is the UI thread.
            System.Threading.Thread.Sleep(RetryDelayMs);
            
            // Cleanup locks again and retry
            TryCleanupStaleLockFiles(fileInfo);
            
            try
            {
                // Any second failure is wrapped in an IOException, so a LiteException from the
                // retry will not reach the handler in Open.
                return new LiteDatabase(connString);
            }
            catch (Exception retryEx)
            {
                // Second attempt failed - throw informative exception
                var ioException = new System.IO.IOException(
                    $"Unable to open database '{fileInfo.FullName}'. " +
                    $"The database may be locked by another process. " +
                    $"Please close any other instances of the application and try again.",
                    retryEx);
                
                ioException.Data["FilePath"] = fileInfo.FullName;
                ioException.Data["MaxRetryAttempts"] = MaxRetryAttempts;
                ioException.Data["RetryDelayMs"] = RetryDelayMs;
                
                throw ioException;
            }
        }

        /// <summary>
        /// Determines if an exception is related to locking or timeout issues.
        /// </summary>
        private static bool IsLockOrTimeoutException(LiteException ex)
        {
            // Plain text matching, so it depends on the wording of LiteDB's messages.
            return ex.Message.IndexOf("locked", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   ex.Message.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Attempts to cleanup stale lock files for the specified database.
        /// Uses IDatabaseLockRecoveryService for the cleanup.
        /// </summary>
        private void TryCleanupStaleLockFiles(System.IO.FileInfo dbFileInfo)
        {
            // For a file that is being created no locks are cleaned, but the retry still runs.
            if (dbFileInfo == null || !dbFileInfo.Exists)
                return;

            try
            {
                // Use the lock recovery service for cleanup
                _lockRecoveryService?.CleanupLocksForDatabase(dbFileInfo.FullName);
            }
            catch (Exception cleanupEx)
            {
                _eventAggregator?.GetEvent<InsertExceptionEvent>()
                    .Publish(new LogExceptionInfo
                    {
                        Title = "Lock File Cleanup Failed",
                        Details = cleanupEx.Message,
                        Exception = cleanupEx
                    });
            }
        }

        public ILiteDatabase Open(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException(Resources.DatabaseFileNotFound, fileInfo.FullName);
            }

            ConnectionString connString = DefaultConnection(filePath);
            try
            {
                return OpenWithLockRecovery(connString, fileInfo);
            }
            catch (LiteException lEx)
            {
                FormatException col;
                // Same message test as the audit provider: it marks a file that is not encrypted
                // with the expected password.
                if (string.Equals(lEx.Message, Resources.FileNotEncryptedExMsg, StringComparison.InvariantCultureIgnoreCase))
                {
                    col = new FormatException(Resources.ExpectingEncryptedDatabase);
                    if (_appendFileInfoFactory != null)
                    {
                        using (var ctx = _appendFileInfoFactory.CreateExport())
                        {
                            ctx.Value.Append(fileInfo, col, "file");
                        }
                    }
                    throw col;
                }
                // Every other LiteException from the first attempt is reported as an unsupported
                // format, even if the file is valid.
                RepositoryNotSupportedException notSupported = new RepositoryNotSupportedException(Resources.UnknownRepoFormat, filePath, lEx);
                if (_appendFileInfoFactory != null)
                {
                    using (var ctx = _appendFileInfoFactory.CreateExport())
                    {
                        ctx.Value.Append(fileInfo, notSupported, "file");
                    }
                }
                throw notSupported;
            }
        }

        /// <summary>
        /// On a <paramref name="fileInfo"/> that <see cref="FileInfo.Exists"/>, populates
        /// an <see cref="Exception"/>.<see cref="Exception.Data"/> with file artifacts.
        /// </summary>
        /// <param name="fileInfo">
        /// .<see cref="FileInfo.Refresh()"/> is performed</param>
        /// <param name="ex"></param>
        private void AppendTo(FileInfo fileInfo, Exception ex)
        {
            try
            {
                // Refresh reads the current file state rather than the cached state from before
                // the failure.
                fileInfo.Refresh();
                // Data.Add throws on a key that already exists; the catch below swallows that and
                // skips the rest.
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
                // appending exception data must never throw
            }
        }

        public ILiteDatabase OpenCreate(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                // An existing file goes through Open, so a wrong format comes back as a
                // FormatException or RepositoryNotSupportedException.
                return Open(fileInfo.FullName);
            }

            ConnectionString connString = DefaultConnection(filePath);
            // A new file makes LiteDB create it, and any LiteException reaches the caller as it
            // is.
            return OpenWithLockRecovery(connString, fileInfo);
        }

        public ILiteDatabase Create(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                // Refuses to overwrite an existing file; the file may still appear between this
                // check and the open.
                throw new ArgumentException(Resources.FileAlreadyExistsExMsg, nameof(filePath));
            }

            ConnectionString connString = DefaultConnection(filePath);
            return OpenWithLockRecovery(connString, fileInfo);
        }
    }
}
