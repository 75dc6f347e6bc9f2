using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Daltetia.Database.Providers
{
    /// <summary>
    /// Provides database lock recovery and management services.
    /// Implements graceful handling of leftover lock files from previous application instances.
    /// </summary>
    [Export(typeof(IDatabaseLockRecoveryService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DatabaseLockRecoveryService : IDatabaseLockRecoveryService
    {
        private const int StaleLockAgeThresholdSeconds = 60;
        private const int MaxWaitTimeMs = 10000;
        private const int CheckIntervalMs = 500;

        /// <summary>
        /// Cleans up stale lock files from all known database locations.
        /// </summary>
        public bool CleanupStaleLocks()
        {
            bool overallSuccess = true;
            var knownDatabasePaths = GetKnownDatabasePaths();

            foreach (var dbPath in knownDatabasePaths)
            {
                if (!CleanupLocksForDatabase(dbPath))
                {
                    overallSuccess = false;
                }
            }

            return overallSuccess;
        }

        /// <summary>
        /// Cleans up stale lock files for a specific database.
        /// </summary>
        public bool CleanupLocksForDatabase(string databasePath)
        {
            if (string.IsNullOrEmpty(databasePath))
                return true;

            try
            {
                var dbFileInfo = new FileInfo(databasePath);
                if (!dbFileInfo.Exists)
                    return true;

                var directory = dbFileInfo.DirectoryName;
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                    return true;

                var lockFilePaths = GetLockFilePaths(dbFileInfo);
                bool cleanupSucceeded = false;

                // Only check for other instances if we find lock files (optimization)
                // Cache the result for all lock files to avoid repeated process enumeration
                bool? hasOtherInstances = null;
                foreach (var lockPath in lockFilePaths)
                {
                    if (TryCleanupLockFile(lockPath, ref hasOtherInstances))
                    {
                        cleanupSucceeded = true;
                    }
                }

                if (cleanupSucceeded)
                {
                    Debug.WriteLine($"DatabaseLockRecoveryService: Cleaned up stale locks for {databasePath}");
                }

                return VerifyDatabaseAccessible(databasePath);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Error cleaning up locks for {databasePath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Waits for database lock to be released, with timeout.
        /// 
        /// NOTE: This method performs blocking I/O operations and should not be called
        /// directly on the UI thread. Use Task.Run or similar to offload to a background thread.
        /// </summary>
        public bool WaitForLockRelease(string databasePath, int timeoutMs = MaxWaitTimeMs)
        {
            // Safety check: warn if called on thread with SynchronizationContext (likely UI thread)
            if (SynchronizationContext.Current != null)
            {
#if DEBUG
                Debug.WriteLine("DatabaseLockRecoveryService: WARNING - WaitForLockRelease called on a thread with a SynchronizationContext (possibly UI thread). This will block. Consider using Task.Run to offload.");
#endif
            }

            var stopwatch = Stopwatch.StartNew();

            while (stopwatch.ElapsedMilliseconds < timeoutMs)
            {
                CleanupLocksForDatabase(databasePath);

                if (VerifyDatabaseAccessible(databasePath))
                {
                    return true;
                }

                Thread.Sleep(CheckIntervalMs);
            }

            return false;
        }

        /// <summary>
        /// Checks if another instance of the application is running.
        /// </summary>
        public bool AreOtherInstancesRunning()
        {
            try
            {
                string currentProcessName;
                int currentProcessId;
                using (var currentProcess = Process.GetCurrentProcess())
                {
                    currentProcessName = currentProcess.ProcessName;
                    currentProcessId = currentProcess.Id;
                }

                var otherInstances = Process.GetProcessesByName(currentProcessName);
                try
                {
                    var remainingInstances = otherInstances.Count(p => p.Id != currentProcessId);

                    if (remainingInstances > 0)
                    {
                        Debug.WriteLine($"DatabaseLockRecoveryService: Found {remainingInstances} other instance(s) of {currentProcessName}");
                        return true;
                    }
                }
                finally
                {
                    foreach (var process in otherInstances)
                        process.Dispose();
                }

                var commonNames = new[] { "Daltetia.Host", "Daltetia" };

                foreach (var name in commonNames)
                {
                    if (name.Equals(currentProcessName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var processes = Process.GetProcessesByName(name);
                    try
                    {
                        if (processes.Any())
                        {
                            Debug.WriteLine($"DatabaseLockRecoveryService: Found {processes.Length} instance(s) of {name}");
                            return true;
                        }
                    }
                    finally
                    {
                        foreach (var process in processes)
                            process.Dispose();
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Error checking for other instances: {ex.Message}");
                // On error, assume other instances are running to be safe (don't delete locks)
                return true;
            }
        }

        /// <summary>
        /// Gets known database file paths used by this application.
        /// </summary>
        private string[] GetKnownDatabasePaths()
        {
            var paths = new[]
            {
                // Common Data (shared)
                System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Northwind Acoustics", "System Engineer", "cataloguing.db"),

                // Local User Data
                System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "System Engineer", "session.db"),
            };

            return paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
        }

        /// <summary>
        /// Gets lock file paths for a database, including newly created locks that may not exist yet.
        /// </summary>
        private string[] GetLockFilePaths(FileInfo dbFileInfo)
        {
            var directory = dbFileInfo.DirectoryName;
            var dbNameWithoutExt = Path.GetFileNameWithoutExtension(dbFileInfo.Name);
            var fullPath = dbFileInfo.FullName;

            // Include potential lock file locations even if they don't exist yet
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                fullPath + "-lock",
                fullPath + "-journal",
                fullPath + ".lock",
                Path.Combine(directory, dbNameWithoutExt + "-lock"),
                Path.Combine(directory, dbNameWithoutExt + ".db-lock"),
                Path.Combine(directory, dbNameWithoutExt + "-journal")
            };

            return paths.ToArray();
        }

        /// <summary>
        /// Attempts to cleanup a lock file if it is stale.
        /// </summary>
        /// <param name="lockFilePath">Path to the lock file.</param>
        /// <param name="cachedOtherInstancesRunning">Cached result of AreOtherInstancesRunning() to avoid repeated process enumeration.</param>
        private bool TryCleanupLockFile(string lockFilePath, ref bool? cachedOtherInstancesRunning)
        {
            try
            {
                if (!File.Exists(lockFilePath))
                    return false;

                // A rollback journal holds data needed to recover the database; it is never removed here.
                if (lockFilePath.EndsWith("-journal", StringComparison.OrdinalIgnoreCase))
                    return false;

                var lockFileInfo = new FileInfo(lockFilePath);
                var lockAge = DateTime.Now - lockFileInfo.LastWriteTime;

                // Only check for other instances once and cache the result
                if (cachedOtherInstancesRunning == null)
                {
                    cachedOtherInstancesRunning = AreOtherInstancesRunning();
                }

                if (lockAge.TotalSeconds > StaleLockAgeThresholdSeconds && !cachedOtherInstancesRunning.Value)
                {
                    // Re-check file state just before deletion to mitigate race condition where
                    // another instance creates a fresh lock between our check and deletion.
                    lockFileInfo.Refresh();
                    if (!lockFileInfo.Exists)
                        return false;
                    var ageBeforeDeletion = DateTime.Now - lockFileInfo.LastWriteTime;
                    if (ageBeforeDeletion.TotalSeconds <= StaleLockAgeThresholdSeconds)
                    {
                        Debug.WriteLine($"DatabaseLockRecoveryService: Lock file {lockFilePath} became recent on re-check ({ageBeforeDeletion.TotalSeconds:F0}s old), not deleting");
                        return false;
                    }
                    File.Delete(lockFilePath);
                    Debug.WriteLine($"DatabaseLockRecoveryService: Deleted stale lock file: {lockFilePath} (age: {ageBeforeDeletion.TotalSeconds:F0}s)");
                    return true;
                }
                else
                {
                    if (lockAge.TotalSeconds <= StaleLockAgeThresholdSeconds)
                    {
                        Debug.WriteLine($"DatabaseLockRecoveryService: Lock file {lockFilePath} is recent ({lockAge.TotalSeconds:F0}s old), not deleting");
                    }
                    else
                    {
                        Debug.WriteLine($"DatabaseLockRecoveryService: Other instances running, not deleting lock file: {lockFilePath}");
                    }
                    return false;
                }
            }
            catch (UnauthorizedAccessException)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Access denied to lock file: {lockFilePath}");
                return false;
            }
            catch (IOException)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Lock file in use: {lockFilePath}");
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Error deleting lock file {lockFilePath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Verifies that the database file is accessible after lock cleanup.
        /// </summary>
        private bool VerifyDatabaseAccessible(string databasePath)
        {
            try
            {
                using (var stream = new FileStream(databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
