namespace Daltetia.Diagnostics
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Log (technical) information to a log destination such as file and database
    /// </summary>
    [DebuggerDisplay("{Timestamp} - {Title,nq}")]
    public sealed class LogInformation
    {
        public string Title { get; set; }
        public string Details { get; set; }
        public DateTime Timestamp { get; set; }

        public LogInformation()
        {
            // Local time at construction; Details has no default here and stays null unless set.
            Timestamp = DateTime.Now;
        }
    }
}
