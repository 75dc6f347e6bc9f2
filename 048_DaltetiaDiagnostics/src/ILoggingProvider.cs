namespace Daltetia.Diagnostics
{
    /// <summary>
    /// Source of the log: started once, exported either to a path the caller chooses or to a
    /// temporary path it returns. The exports report failure with false rather than by throwing.
    /// </summary>
    public interface ILoggingProvider
    {
        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();
        /// <summary>
        /// Exports the log entries to a local file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>Returns true if log file has exported successfully.</returns>
        bool ExportToFile(string filePath);
        /// <summary>
        /// Exports the log entries to a local file.
        /// </summary>
        /// <param name="temporaryFilePath">The temporary file path.</param>
        /// <returns>Returns true if log file has exported  successfully.</returns>
        bool ExportToFile(out string temporaryFilePath);
        /// <summary>
        /// Gets the log file path.
        /// </summary>
        /// <value>
        /// The log file path.
        /// </value>
        string LogPath { get; }
    }
}
