namespace Daltetia.Host.Infrastructure.Events;

using Daltetia.Data;

/// <summary>
/// Payload published with the <see cref="OutputChannelSelectedEvent"/>.
/// </summary>
public struct OutputChannelSelectedEventPayload
{
    /// <summary>
    /// Default instances have null Module and Channel and an EqView of Current.
    /// </summary>
    public DriveModule Module;
    public IOutputDspModel Channel;
    public GraphView EqView;
}
