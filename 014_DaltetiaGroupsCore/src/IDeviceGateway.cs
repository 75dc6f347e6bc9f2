using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.Groups.Core;

public enum ObservationSource
{
    /// <summary>
    /// The device was reachable and was read directly.
    /// </summary>
    Wire,
    /// <summary>
    /// The device could not be reached, so the last-known local values were
    /// used. A residual overlay missing from such an observation is unknown,
    /// not absent.
    /// </summary>
    Cache,
}

/// <summary>
/// What one pass needs to observe, optionally limited to a band window.
/// </summary>
public readonly struct ObserveScope
{
    /// <summary>
    /// Interactive is the zero value, so default(ObserveScope), the ObserveAsync default, equals
    /// ObserveScope.Interactive with a 0,0 window.
    /// </summary>
    public enum Kind
    {
        /// <summary>Interactive pass.</summary>
        Interactive,
        /// <summary>Everything.</summary>
        Full,
        /// <summary>Bands [start, start+count).</summary>
        Window,
        /// <summary>No reads: return the device's local mirror only.</summary>
        Cached,
    }

    public Kind Mode { get; }
    public int WindowStart { get; }
    public int WindowCount { get; }
    /// <summary>
    /// Instances come only from the factories below. Start and count are stored unchecked, so
    /// negative or overflowing windows pass through as given.
    /// </summary>
    private ObserveScope(Kind mode, int start, int count)
    { Mode = mode; WindowStart = start; WindowCount = count; }

    public static ObserveScope Interactive =>
        new ObserveScope(Kind.Interactive, 0, 0);

    public static ObserveScope Full =>
        new ObserveScope(Kind.Full, 0, 0);

    /// <summary>Window [start, start+count).</summary>
    public static ObserveScope Window(int start, int count) =>
        new ObserveScope(Kind.Window, start, count);

    public static ObserveScope Cached =>
        new ObserveScope(Kind.Cached, 0, 0);
}

/// <summary>The hosting layer's device surface: everything needed to
/// observe a device and execute intents on it.</summary>
public interface IDeviceGateway
{
    string DeviceKey { get; }
    /// <summary>
    /// Membership masks are bytes, so only channels 0 to 7 can be expressed as membership bits.
    /// </summary>
    int LayeredChannelCount { get; }

    /// <summary>Whether the device is reachable enough to observe and
    /// execute.</summary>
    Task<bool> IsReadyAsync(CancellationToken ct);

    /// <summary>Observation of membership and overlay values within the
    /// given scope.</summary>
    Task<DeviceObservedState> ObserveAsync(CancellationToken ct, ObserveScope scope = default);

    // Execution intents:
    Task WriteMembershipAsync(ImmutableDictionary<GroupId, byte> bits, CancellationToken ct);
    /// <summary>
    /// Every parameter, Mute included, travels as a double, one parameter per call.
    /// </summary>
    Task WriteOverlayAsync(int channel, GroupId layer, OverlayParam param, double value, CancellationToken ct);
    /// <summary>
    /// This is the executor for the reconciler's FlushLayer intent, which targets observed layers
    /// no longer in the desired membership.
    /// </summary>
    Task FlushLayerAsync(int channel, GroupId layer, CancellationToken ct);
}

/// <summary>
/// Diagnostic, read-only interface kept separate from
/// <see cref="IDeviceGateway"/>.
/// </summary>
public interface IDeviceInspector
{
    /// <summary>Reads the base value of <paramref name="param"/> on a
    /// channel.</summary>
    Task<double> ReadBaseAsync(int channel, OverlayParam param, CancellationToken ct);

    /// <summary>Reads the overlay value of <paramref name="param"/> on a
    /// channel and layer.</summary>
    Task<double> ReadOverlayAsync(int channel, GroupId layer, OverlayParam param, CancellationToken ct);
}
