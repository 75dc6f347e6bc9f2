namespace Daltetia.Database
{
    /// <summary>
    /// Tells whether a file can be opened as an encrypted database, without keeping it open.
    /// Implemented by SecureLiteDatabaseConnectionAuditProvider_v5_0_14.
    /// </summary>
    public interface ISecureLiteDatabaseConnectionAuditProvider
    {
        ConnectionAuditResult Evaluate(string filePath);
    }
}
