using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Daltetia.Database.Providers
{
    /// <summary>
    /// Service for detecting and recovering from database lock issues.
    /// Cleans up stale lock files left behind by crashed processes.
    /// </summary>
    [Export(typeof(IDatabaseLockRecoveryService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DatabaseLockRecoveryService : IDatabaseLockRecoveryService
    {
        // Lock files older than 60 seconds are considered stale
        private const int StaleLockAgeThresholdSeconds = 60;
        
        // Maximum time to wait for lock release
        private const int MaxWaitTimeMs = 10000;
        
        // Check interval when waiting for lock release
        private const int CheckIntervalMs = 500;

        /// <summary>
        /// Cleans up stale lock files for all known Daltetia databases.
        /// </summary>
        public bool CleanupStaleLocks()
        {
            // Starts true and only turns false, so this means every database passed, not that any
            // lock was removed; with no paths it returns true.
            bool anyCleanedUp = true;
            
            string[] knownDatabasePaths = GetKnownDatabasePaths();
            
            foreach (var dbPath in knownDatabasePaths)
            {
                // Every path is processed even after a failure, so one bad database does not stop
                // cleanup of the others.
                if (!CleanupLocksForDatabase(dbPath))
                {
                    anyCleanedUp = false;
                }
            }
            
            return anyCleanedUp;
        }

        /// <summary>
        /// Cleans up lock files for a specific database.
        /// </summary>
        public bool CleanupLocksForDatabase(string databasePath)
        {
            // An empty path, a missing file or a missing folder counts as success, since there is
            // nothing to clean.
            if (string.IsNullOrEmpty(databasePath))
                return true;

            try
            {
                var dbFileInfo = new System.IO.FileInfo(databasePath);
                if (!dbFileInfo.Exists)
                    return true;

                string directory = dbFileInfo.DirectoryName;
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                    return true;

                // Common lock file patterns for LiteDB and other databases
                string[] possibleLockFiles = GetLockFilePaths(dbFileInfo);

                bool anyCleanedUp = false;
                // Null means not yet checked; TryCleanupLockFile fills it on the first lock file
                // found, so the process scan runs at most once per call.
                bool? cachedOtherInstancesRunning = null; // Compute once per cleanup pass
                
                foreach (var lockFile in possibleLockFiles)
                {
                    if (TryCleanupLockFile(lockFile, ref cachedOtherInstancesRunning))
                    {
                        anyCleanedUp = true;
                    }
                }

                if (anyCleanedUp)
                {
                    Debug.WriteLine($"DatabaseLockRecoveryService: Cleaned up stale locks for {databasePath}");
                }

                // Also try to verify database is accessible
                return VerifyDatabaseAccessible(databasePath);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Error cleaning up locks for {databasePath}: {ex.Message}");
                // Any failure, including one from the accessibility check, reports the database as
                // unusable instead of throwing.
                return false;
            }
        }

        /// <summary>
        /// Waits for a lock to be released with timeout.
        /// </summary>
        public bool WaitForLockRelease(string databasePath, int timeoutMs = MaxWaitTimeMs)
        {
            // Warn if called on a thread that might be the UI thread
            if (System.Threading.SynchronizationContext.Current != null)
            {
                Debug.WriteLine("DatabaseLockRecoveryService: WARNING - WaitForLockRelease called on a thread with a SynchronizationContext (possibly UI thread). This will block. Consider using Task.Run to offload.");
            }
            
            // Each pass runs a cleanup, an open attempt and a 500 ms sleep, so the default 10000
            // ms allows about 20 passes and may overrun the timeout by up to one pass.
            var sw = Stopwatch.StartNew();
            
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                // Try to clean up any stale locks
                CleanupLocksForDatabase(databasePath);
                
                // Check if database is accessible
                if (VerifyDatabaseAccessible(databasePath))
                {
                    return true;
                }
                
                // Wait before checking again
                System.Threading.Thread.Sleep(CheckIntervalMs);
            }
            
            return false;
        }

        /// <summary>
        /// Checks if other instances of Daltetia are running.
        /// First looks for other processes sharing the current process name,
        /// then for processes named "Daltetia.Host" or "Daltetia".
        /// </summary>
        public bool AreOtherInstancesRunning()
        {
            try
            {
                // Get current process name and id
                string currentProcessName;
                int currentProcessId;
                using (var currentProcess = System.Diagnostics.Process.GetCurrentProcess())
                {
                    currentProcessName = currentProcess.ProcessName;
                    currentProcessId = currentProcess.Id;
                }

                // Look for other processes with the same name as this one
                var sameNameProcesses = System.Diagnostics.Process.GetProcessesByName(currentProcessName);
                try
                {
                    // The current process shares its own name, so it is excluded by Id; any other
                    // match means another instance may still hold the database.
                    int otherCount = sameNameProcesses.Count(p => p.Id != currentProcessId);
                    if (otherCount > 0)
                    {
                        Debug.WriteLine($"DatabaseLockRecoveryService: Found {otherCount} other instance(s) of {currentProcessName}");
                        return true;
                    }
                }
                finally
                {
                    // Process objects hold OS handles, so every returned process is disposed,
                    // including on the early return.
                    foreach (var process in sameNameProcesses)
                        process.Dispose();
                }

                // Also catches the main host when this code runs in a process with a different
                // name.
                string[] processNamesToCheck = new[] { "Daltetia.Host", "Daltetia" };
                
                foreach (var processName in processNamesToCheck)
                {
                    // Skip if this is our own process name (already checked above)
                    if (processName.Equals(currentProcessName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var processes = System.Diagnostics.Process.GetProcessesByName(processName);
                    try
                    {
                        if (processes.Any())
                        {
                            Debug.WriteLine($"DatabaseLockRecoveryService: Found {processes.Length} instance(s) of {processName}");
                            return true;
                        }
                    }
                    finally
                    {
                        // Dispose all processes - must use foreach for IDisposable cleanup
                        foreach (var process in processes)
                            process.Dispose();
                    }
                }
                
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Error checking for other instances: {ex.Message}");
                // Errors count as instances running, which blocks lock deletion rather than
                // risking removal of a live lock.
                return true; // Assume there might be other instances
            }
        }

        /// <summary>
        /// Gets the known database paths used by Daltetia.
        /// </summary>
        private string[] GetKnownDatabasePaths()
        {
            // Only these two fixed databases are covered by CleanupStaleLocks; other paths must go
            // through CleanupLocksForDatabase.
            var possiblePaths = new[]
            {
                // ProgramData (CommonApplicationData)
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Northwind Acoustics", "System Engineer", "cataloguing.db"),
                
                // LocalApplicationData
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "System Engineer", "session.db"),
            };
            
            // GetFolderPath can return an empty string, but Path.Combine then still gives a
            // relative path, so this filter seldom removes anything.
            return possiblePaths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
        }

        /// <summary>
        /// Gets possible lock file paths for a database file.
        /// Uses HashSet to automatically deduplicate identical paths.
        /// </summary>
        private string[] GetLockFilePaths(System.IO.FileInfo dbFileInfo)
        {
            string directory = dbFileInfo.DirectoryName;
            // For "session.db" this gives "session", so candidates include both "session.db-lock"
            // and "session-lock".
            string probableFileName = Path.GetFileNameWithoutExtension(dbFileInfo.Name);
            string dbFileFullName = dbFileInfo.FullName;
            
            // Use HashSet to automatically deduplicate if paths overlap
            var lockFiles = new System.Collections.Generic.HashSet<string>(
                StringComparer.OrdinalIgnoreCase)
            {
                dbFileFullName + "-lock",
                dbFileFullName + "-journal",
                dbFileFullName + ".lock",
                Path.Combine(directory, probableFileName + "-lock"),
                Path.Combine(directory, probableFileName + ".db-lock"),
                Path.Combine(directory, probableFileName + "-journal"),
            };

            // The case-insensitive set drops duplicates, such as "session.db-lock" produced by
            // both the full name and the stem forms.
            return lockFiles.ToArray();
        }

        /// <summary>
        /// Attempts to cleanup a lock file if it's stale.
        /// </summary>
        /// <param name="lockFilePath">Path to the lock file.</param>
        /// <param name="cachedOtherInstancesRunning">Cached result of AreOtherInstancesRunning() to avoid repeated expensive checks within one cleanup pass</param>
        private bool TryCleanupLockFile(string lockFilePath, ref bool? cachedOtherInstancesRunning)
        {
            try
            {
                if (!File.Exists(lockFilePath))
                    return false;

                // A journal holds rollback data for an interrupted write, so it is never removed here.
                if (lockFilePath.EndsWith("-journal", StringComparison.OrdinalIgnoreCase))
                    return false;

                var fileInfo = new System.IO.FileInfo(lockFilePath);
                // Age uses local LastWriteTime, so a file written in the future gives a negative
                // age and is never treated as stale.
                var fileAge = DateTime.Now - fileInfo.LastWriteTime;

                // Compute the expensive check only once per cleanup pass
                if (!cachedOtherInstancesRunning.HasValue)
                {
                    // Only computed once a lock file actually exists, so a database with no lock
                    // files never triggers a process scan.
                    cachedOtherInstancesRunning = AreOtherInstancesRunning();
                }

                // Only cleanup stale lock files when no other instances are running
                if (fileAge.TotalSeconds > StaleLockAgeThresholdSeconds && !cachedOtherInstancesRunning.Value)
                {
                    // Re-check file timestamp before deleting to ensure it hasn't become active
                    fileInfo.Refresh();
                    
                    // Check if file still exists (might have been deleted by another process)
                    if (!fileInfo.Exists)
                    {
                        // Another process already removed the file, so this pass did not clean
                        // anything up.
                        return false;
                    }
                    
                    var currentFileAge = DateTime.Now - fileInfo.LastWriteTime;
                    
                    // Re-reading the timestamp narrows the window in which a lock refreshed since
                    // the first check would be deleted.
                    if (currentFileAge.TotalSeconds <= StaleLockAgeThresholdSeconds)
                    {
                        // File became active between check and delete - don't delete it
                        Debug.WriteLine($"DatabaseLockRecoveryService: Lock file {lockFilePath} became recent on re-check ({currentFileAge.TotalSeconds:F0}s old), not deleting");
                        return false;
                    }
                    
                    // File is still stale - safe to delete
                    File.Delete(lockFilePath);
                    Debug.WriteLine($"DatabaseLockRecoveryService: Deleted stale lock file: {lockFilePath} (age: {currentFileAge.TotalSeconds:F0}s)");
                    return true;
                }

                if (fileAge.TotalSeconds <= StaleLockAgeThresholdSeconds)
                {
                    Debug.WriteLine($"DatabaseLockRecoveryService: Lock file {lockFilePath} is recent ({fileAge.TotalSeconds:F0}s old), not deleting");
                }
                else
                {
                    Debug.WriteLine($"DatabaseLockRecoveryService: Other instances running, not deleting lock file: {lockFilePath}");
                }
                
                // Files younger than 60 s, or present while other instances run, are kept.
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                Debug.WriteLine($"DatabaseLockRecoveryService: Access denied to lock file: {lockFilePath}");
                return false;
            }
            catch (IOException)
            {
                // Usually the lock file is still held open by another process, so it is left
                // alone.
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
        /// Verifies that the database can be accessed.
        /// </summary>
        private bool VerifyDatabaseAccessible(string databasePath)
        {
            try
            {
                // Try to open the file with minimal access
                using (var stream = new FileStream(
                    databasePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    // FileShare.ReadWrite lets this succeed while another process has the file
                    // open for writing; it only proves the file can be read.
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
