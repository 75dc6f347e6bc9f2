namespace Daltetia.Groups.Core;

/// <summary>A single requested change to one Daltetia device — the unit the group-engine emits.</summary>
/// <remarks>
/// Concrete intents mirror the two ui-server command families:
/// <list type="bullet">
///   <item><description><see cref="SetMembershipBit"/> ↔ <c>set_group_bit</c> (membership)</description></item>
///   <item><description><see cref="WriteOverlay"/>  ↔ <c>write_layer_param</c> (per-layer overlay value)</description></item>
/// </list>
/// plus <see cref="FlushLayer"/>, which asks for a layer to be flushed on a channel.
/// Group is identified by the stable <see cref="GroupId"/> (wire layer 1..12).
/// </remarks>
public abstract record DeviceIntent
{
    /// <summary>
    /// Protected, so only derived records can build an intent. Every concrete kind stores its
    /// target channel here, so code that routes intents by channel can read Channel or deconstruct
    /// it without switching on the concrete type. Channel is an init property, so a with-expression
    /// can retarget an intent to another channel and keep its other fields.
    /// </summary>
    protected DeviceIntent(int Channel) => this.Channel = Channel;

    /// <summary>The channel the intent targets.</summary>
    public int Channel { get; init; }

    /// <summary>Deconstructs the intent into its channel.</summary>
    public void Deconstruct(out int Channel) => Channel = this.Channel;

    /// <summary>
    /// Sets or clears the bit <paramref name="Channel"/> in the membership of <paramref name="Group"/>.
    /// Fields because ui-server's <c>set_group_bit</c> is positional: <c>(channel, group, value)</c>.
    /// </summary>
    /// <param name="Group">Which group's membership bit to set.</param>
    /// <param name="Value">
    /// <see langword="true"/> to mark the bit <b>in</b> the group;
    /// <see langword="false"/> to mark it <b>out</b>.
    /// </param>
    public sealed record SetMembershipBit(int Channel, GroupId Group, bool Value) : DeviceIntent(Channel)
    {
        /// <inheritdoc />
        public override string ToString() => $"bit ch{Channel}/{Group}={(Value ? 1 : 0)}";
    }

    /// <summary>
    /// Drives one overlay parameter toward its target (← ui-server <c>write_layer_param</c>).
    /// </summary>
    /// <param name="Layer">Which group's layer to write.</param>
    /// <param name="Param">Which overlay parameter to write.</param>
    /// <param name="Value">The target value.</param>
    public sealed record WriteOverlay(int Channel, GroupId Layer, OverlayParam Param, double Value) : DeviceIntent(Channel)
    {
        /// <inheritdoc />
        public override string ToString() => $"write ch{Channel}/{Layer} {Param}={Value}";
    }

    /// <summary>
    /// Flushes this channel's <b>layer</b> — used when its group is no longer active on the channel,
    /// so the layer does not keep applying its held overlay.
    /// </summary>
    public sealed record FlushLayer(int Channel, GroupId Layer) : DeviceIntent(Channel)
    {
        /// <inheritdoc />
        public override string ToString() => $"flush ch{Channel}/{Layer}";
    }
}
