namespace Daltetia.Host.Infrastructure.Events;

/// <summary>
/// Payload published with the <see cref="InputChannelSelectedEvent"/>.
/// </summary>
public struct InputChannelSelectedEventPayload
{
    /// <summary>
    /// Struct payload, so a default instance has a null Module and View of Current.
    /// </summary>
    public DriveModule Module;
    public GraphView View;
}
