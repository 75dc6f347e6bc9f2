namespace Daltetia.Host.Infrastructure.Comparison;

/// <summary>
/// Represents a single value read from an applied session.
/// </summary>
public sealed class SessionEntityValue
{
    /// <summary>
    /// Identifies the value by object, method and layer numbers, matching the keys of
    /// EntityValueMismatch.
    /// </summary>
    public uint ObjectNumber { get; set; }
    public uint MethodNumber { get; set; }
    public ushort LayerNumber { get; set; }
    public object AppliedValue { get; set; }
    public string EntityTypeName { get; set; }
    public string OriginalClassName { get; set; }
    /// <summary>
    /// Flags whether AppliedValueDisplay came from a name mapping instead of the raw value.
    /// </summary>
    public bool HasDisplayNameMapping { get; set; }
    public string AppliedValueDisplay { get; set; }
}
