/// <summary>
/// Sealed class with no members; DebugPortAccess exposes one through U3Instance.
/// </summary>
public sealed class U3 {
}
