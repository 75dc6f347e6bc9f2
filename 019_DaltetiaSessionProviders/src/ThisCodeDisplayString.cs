namespace Daltetia.Session.Providers
{
    /// <summary>
    /// Debugger display text shared by the session change items.
    /// </summary>
    internal static class ThisCodeDisplayString
    {
        public const string DebuggerDisplay = "{Key}, {LastAccessedOn}";
    }
}
