/*
 * Log entry carrying a source and message alongside the inherited time stamp and index.
 */
namespace Daltetia.IO.Providers
{
    public sealed class LogItem : LogItemBase
    {
        public string Source { get; internal set; }
        public string Message { get; internal set; }
    }
}
