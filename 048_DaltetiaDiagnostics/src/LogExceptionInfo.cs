namespace Daltetia.Diagnostics
{
    using System;

    /// <summary>
    /// Log exception-related information to a log destination such as file and database
    /// </summary>
    public sealed class LogExceptionInfo
    {
        public string Title { get; set; }
        public string Details { get; set; }
        public Exception Exception { get; set; }
        public string ExceptionMessage { get; set; }
        public DateTime Timestamp { get; set; }

        public LogExceptionInfo()
        {
            // Local time at construction; set Timestamp afterwards to record a different moment.
            Timestamp = DateTime.Now;
            // Default text so Details is never null unless a caller sets it so.
            Details = "no information provided";
        }
    }
}
