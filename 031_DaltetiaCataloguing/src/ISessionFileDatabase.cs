namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Defines the DTO usage for a session database file
    /// </summary>
    public enum SessionDatabaseUsage
    {
        /// <summary>
        /// Each value identifies which system resource a database file is read from and applied to,
        /// so a stored file is routed by this tag; renaming or reordering members may break files
        /// saved earlier if the value is persisted.
        /// </summary>
        ApplicationSettings,
        SessionDisplayUnits,
        DriveModuleSessionPositions,
        GroupSessionInfo,
        DeviceInputChannelEqToggle,
        DeviceOutputChannelEqToggle,
        RackLocationNames
    }

    /// <summary>
    /// Provides session file database-level interactions
    /// </summary>
    public interface ISessionFileDatabase
    {
        /// <summary>
        /// Gets the session database file usage
        /// </summary>
        SessionDatabaseUsage Usage { get; }

        /// <summary>
        /// Gets the database DTO in raw file format
        /// </summary>
        SessionDatabaseInformation GetDatabase();

        /// <summary>
        /// Applies the specified database DTO to the corresponding system resources
        /// </summary>
        /// <param name="databaseData">The database file DTO</param>
        void ApplyDatabase(object databaseData);
    }
}
