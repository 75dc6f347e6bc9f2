namespace Daltetia.Host.Infrastructure.Events;


/// <summary>
/// Class used for the parameter when publishing events via the
/// <see cref="WarningEvent"/>.
/// </summary>
public sealed class WarningEventInfo
{
    /// <summary>
    /// The title of the warning.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// The message of the warning.
    /// </summary>
    public string Message { get; set; }
}
