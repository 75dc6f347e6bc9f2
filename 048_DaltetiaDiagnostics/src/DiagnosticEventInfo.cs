namespace Daltetia.Diagnostics
{
    /// <summary>
    /// Diagnostic information that needs to be logged.
    /// </summary>
    public sealed class DiagnosticEventInfo
    {
        /// <summary>
        /// Plain title and details only; this type has no timestamp or exception.
        /// </summary>
        public string Title { get; set; }
        public string Details { get; set; }
    }
}
