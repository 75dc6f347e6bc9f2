namespace Daltetia.Database
{
    /// <summary>
    /// The outcome of auditing a database file with
    /// <see cref="ISecureLiteDatabaseConnectionAuditProvider.Evaluate"/>.
    /// </summary>
    public enum ConnectionAuditResult
    {
        /// <summary>Opens with the application's password.</summary>
        Supported,
        /// <summary>A database that is not encrypted yet; an upgrade encrypts it.</summary>
        ExpectingEncryption,
        /// <summary>Empty, or not a database of a known format.</summary>
        NotSupported,
        /// <summary>Opens, but the file is read-only or access is denied.</summary>
        ReadOnly,
        /// <summary>Held open by another process.</summary>
        InUse,
        /// <summary>The file does not exist.</summary>
        FileNotFound,
    }
}
