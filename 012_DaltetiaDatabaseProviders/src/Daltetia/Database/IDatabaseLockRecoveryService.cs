namespace Daltetia.Database
{
    /// <summary>
    /// Removes stale lock files left next to a database by a process that ended without closing
    /// it. Implemented by DatabaseLockRecoveryService.
    /// </summary>
    public interface IDatabaseLockRecoveryService
    {
        /// <summary>
        /// Returns true when the database is readable afterwards (or there is nothing to clean).
        /// </summary>
        bool CleanupLocksForDatabase(string databasePath);
    }
}
