using System;
using System.Collections.ObjectModel;

namespace Daltetia.FullMode.Module.Services
{
    /// <summary>
    /// Service for diagnostic operations including log management
    /// </summary>
    public interface IDiagnosticsService
    {
        /// <summary>
        /// Gets the most recent log entries for display in the UI
        /// </summary>
        ObservableCollection<LogItemViewModel> RecentLogs { get; }

        /// <summary>
        /// Gets the timestamp when the application was started
        /// </summary>
        DateTime ApplicationStartTime { get; }

        /// <summary>
        /// Gets the system uptime information
        /// </summary>
        TimeSpan Uptime { get; }

        /// <summary>
        /// Clears the recent logs from memory
        /// </summary>
        void ClearRecentLogs();

        /// <summary>
        /// Refreshes the log data from the underlying data source
        /// </summary>
        void RefreshRecentLogs();
    }
}
