using System;
using Daltetia.Diagnostics;

namespace Daltetia.FullMode.Module
{
    /// <summary>
    /// One entry of the full-mode screen's recent log list, built by DiagnosticsService from an
    /// error, warning or exception event.
    /// </summary>
    public sealed class LogItemViewModel
    {
        public string Title { get; set; }

        public string Details { get; set; }

        public DateTime Timestamp { get; set; }

        public LogItemSeverity Severity { get; set; }
    }
}
