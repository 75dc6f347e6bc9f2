namespace Daltetia.Host.Infrastructure.Comparison;

/// <summary>
/// Outcome of an entity comparison.
/// </summary>
public enum ComparisonStatus
{
    /// <summary>
    /// Numeric values are explicit; keep them stable if they are stored or compared.
    /// </summary>
    Success = 0,
    PartialMatch = 1,
    Failed = 2,
    TimedOut = 3,
}
