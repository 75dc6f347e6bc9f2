/*
 * Collects error, warning and exception log events from the Prism event aggregator into a bounded,
 * most-recent-first collection that WPF views can bind to, and reports when the service started
 * and how long it has run. The constructor subscribes all three handlers, and each handler builds
 * a LogItemViewModel with its own severity and passes it to AddLogItem. AddLogItem and
 * ClearRecentLogs both change the collection under the lock that is also registered with WPF
 * binding. Dispose removes the same three subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Data;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.FullMode.Module.Services
{
    /// <summary>
    /// Service implementation for diagnostics and monitoring.
    /// </summary>
    [Export(typeof(IDiagnosticsService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiagnosticsService : IDiagnosticsService, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ObservableCollection<LogItemViewModel> _recentLogs;
        /// <summary>
        /// This same object is handed to EnableCollectionSynchronization, so WPF binding and the
        /// code here use one lock; locking on any other object would not guard against the bound
        /// views reading the collection.
        /// </summary>
        private readonly object _logsLock = new object();
        /// <summary>
        /// Set once in the constructor from local time, so Uptime is measured from when the service
        /// was built, not from when the process started.
        /// </summary>
        private readonly DateTime _startTime;
        private bool _disposed;

        /// <summary>
        /// The Shared creation policy gives one instance per MEF container, so the event
        /// subscriptions below are made once per container.
        /// </summary>
        [ImportingConstructor]
        public DiagnosticsService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _startTime = DateTime.Now;
            _recentLogs = new ObservableCollection<LogItemViewModel>();

            // Enable synchronization for cross-thread access
            BindingOperations.EnableCollectionSynchronization(_recentLogs, _logsLock);

            // Subscribe to log events
            _eventAggregator.GetEvent<InsertErrorEvent>().Subscribe(OnErrorReceived, ThreadOption.UIThread);
            _eventAggregator.GetEvent<InsertWarningEvent>().Subscribe(OnWarningReceived, ThreadOption.UIThread);
            // ThreadOption.UIThread has Prism call each handler on the UI thread, even when the
            // event is published from a background thread.
            _eventAggregator.GetEvent<InsertExceptionEvent>().Subscribe(OnExceptionReceived, ThreadOption.UIThread);
        }

        /// <summary>
        /// Gets the recent log items.
        /// </summary>
        public ObservableCollection<LogItemViewModel> RecentLogs => _recentLogs;

        /// <summary>
        /// Gets the application start time.
        /// </summary>
        public DateTime ApplicationStartTime => _startTime;

        /// <summary>
        /// Gets the application uptime.
        /// </summary>
        public TimeSpan Uptime => DateTime.Now - _startTime;

        /// <summary>
        /// Clears the recent logs.
        /// </summary>
        public void ClearRecentLogs()
        {
            lock (_logsLock)
            {
                _recentLogs.Clear();
            }
        }

        /// <summary>
        /// Refreshes the recent logs list.
        /// </summary>
        public void RefreshRecentLogs()
        {
        }

        #region Event Handlers

        private void OnErrorReceived(LogInformation logInfo)
        {
            var logItem = new LogItemViewModel
            {
                Title = logInfo.Title,
                Details = logInfo.Details,
                Timestamp = logInfo.Timestamp,
                Severity = LogItemSeverity.Error
            };

            AddLogItem(logItem);
        }

        private void OnWarningReceived(LogInformation logInfo)
        {
            var logItem = new LogItemViewModel
            {
                Title = logInfo.Title,
                Details = logInfo.Details,
                Timestamp = logInfo.Timestamp,
                Severity = LogItemSeverity.Warning
            };

            AddLogItem(logItem);
        }

        private void OnExceptionReceived(LogExceptionInfo exInfo)
        {
            // An exception event with a null Exception gets the fixed text "Unknown exception" as
            // Details instead of failing.
            var logItem = new LogItemViewModel
            {
                Title = exInfo.Title,
                Details = exInfo.Exception?.ToString() ?? "Unknown exception",
                Timestamp = exInfo.Timestamp,
                Severity = LogItemSeverity.Exception
            };

            AddLogItem(logItem);
        }

        private void AddLogItem(LogItemViewModel item)
        {
            lock (_logsLock)
            {
                // Add to the beginning of the collection (most recent first)
                _recentLogs.Insert(0, item);

                // Limit to 50 most recent items
                while (_recentLogs.Count > 50)
                {
                    // Removes from the end, where the oldest items sit. For example, if 50 items
                    // are held and a new one is inserted at index 0, the count becomes 51, and the
                    // item at index 50 is dropped to bring the count back to 50.
                    _recentLogs.RemoveAt(_recentLogs.Count - 1);
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes resources used by the service.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose call returns here, so the unsubscribe calls run only once.
            if (_disposed)
                return;

            // Unsubscribe from events
            _eventAggregator.GetEvent<InsertErrorEvent>().Unsubscribe(OnErrorReceived);
            _eventAggregator.GetEvent<InsertWarningEvent>().Unsubscribe(OnWarningReceived);
            _eventAggregator.GetEvent<InsertExceptionEvent>().Unsubscribe(OnExceptionReceived);

            _disposed = true;
        }
    }
}
