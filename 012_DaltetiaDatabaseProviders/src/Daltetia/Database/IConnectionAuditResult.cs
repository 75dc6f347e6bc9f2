namespace Daltetia.Database
{
    /// <summary>
    /// One audited file and its <see cref="ConnectionAuditResult"/>, as listed by the audit
    /// provider's Parse.
    /// </summary>
    public interface IConnectionAuditResult
    {
    }
}
