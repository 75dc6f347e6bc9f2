namespace Daltetia.Diagnostics
{
    using System;

    /// <summary>
    /// Log user friendly information and exception to log destination such as file and database
    /// </summary>
    public sealed class LogUserFriendlyExceptionInfo
    {
        public string Title { get; set; }
        public string Details { get; set; }
        public string UserFriendlyMessage { get; set; }
        public Exception Exception { get; set; }
        public DateTime Timestamp { get; set; }

        public LogUserFriendlyExceptionInfo()
        {
            // Local time, taken at construction, so it marks when the record was created, not when
            // it is written.
            Timestamp = DateTime.Now;
            // Default text so Details is never null unless a caller sets it so.
            Details = "no information provided";
        }
    }
}
