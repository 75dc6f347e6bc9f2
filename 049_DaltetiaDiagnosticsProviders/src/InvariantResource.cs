namespace Daltetia.Diagnostics.Providers
{
    /// <summary>
    /// Texts that are never translated: formats of stored log entries and developer messages.
    /// </summary>
    internal static class InvariantResource
    {
        public const string FileNameNotAllowedExMsg = "The log cannot be exported onto the log database file itself.";

        public const string ShortenedMsgFormat = "{0}... (shortened; the full message is kept in file storage)";

        public const string FileStorageFileNameFormat = "LogItem{0}.txt";
    }
}
