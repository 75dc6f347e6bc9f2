namespace Daltetia.Host.Infrastructure;

/// <summary>
/// Availability of the device discovery services.
/// </summary>
public enum DiscoveryServiceAvailability
{
    /// <summary>
    /// Full, Partial and None are states; Starting precedes them during start up.
    /// </summary>
    Full = 0,
    Partial = 1,
    None = 2,
    Starting = 3,
}
