namespace Daltetia.Host.Infrastructure;

/// <summary>
/// Available sub views of the Tune view.
/// </summary>
public enum TuneSubViews
{
    /// <summary>
    /// Payload values of TuneSubViewChangedEvent.
    /// </summary>
    ChannelEq = 0,
    GroupChannelEq = 1,
    ChannelLogs = 2,
}
