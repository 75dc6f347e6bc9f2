using System;
using System.Linq;
using Daltetia.IO;
using Prism.Mvvm;

namespace Daltetia.FullMode.Module.Models
{
    /// <summary>
    /// View model for session information display.
    /// Shows debug/FULL mode status, session duration, and device counts.
    /// </summary>
    public class SessionInfoViewModel : BindableBase
    {
        private readonly DateTime _startTime;
        private int _connectedDeviceCount;
        private int _totalDevicesDiscovered;
        private string _currentUser;
        private bool _isDebugMode;
        private bool _isFullMode;

        public SessionInfoViewModel()
        {
            // The start time is fixed once per instance in local time, so wall-clock changes shift
            // Uptime.
            _startTime = DateTime.Now;
            // The flags are a snapshot. Later session configuration changes show only after
            // another RefreshFromSession call.
            RefreshFromSession();
        }

        /// <summary>
        /// Session start time.
        /// </summary>
        public DateTime StartTime => _startTime;

        /// <summary>
        /// Session duration (time since creation).
        /// </summary>
        public TimeSpan Uptime => DateTime.Now - _startTime;

        /// <summary>
        /// Formatted uptime string (e.g., "2h 34m").
        /// </summary>
        public string UptimeDisplay
        {
            get
            {
                // Read once so that every part of the text comes from the same instant.
                var uptime = Uptime;
                // For example, 1d 2h 3m 40s shows "1d 2h 3m", 2h 34m 10s shows "2h 34m" and 59m
                // 59s shows "59m 59s". Seconds appear only under one hour.
                if (uptime.TotalDays >= 1)
                    return $"{(int)uptime.TotalDays}d {uptime.Hours}h {uptime.Minutes}m";
                if (uptime.TotalHours >= 1)
                    return $"{(int)uptime.TotalHours}h {uptime.Minutes}m";
                return $"{uptime.Minutes}m {uptime.Seconds}s";
            }
        }

        /// <summary>
        /// Number of devices currently connected.
        /// </summary>
        public int ConnectedDeviceCount
        {
            get => _connectedDeviceCount;
            set => SetProperty(ref _connectedDeviceCount, value);
        }

        /// <summary>
        /// Total number of devices discovered in this session.
        /// </summary>
        public int TotalDevicesDiscovered
        {
            get => _totalDevicesDiscovered;
            set => SetProperty(ref _totalDevicesDiscovered, value);
        }

        /// <summary>
        /// Current user name.
        /// </summary>
        public string CurrentUser
        {
            get => _currentUser;
            set => SetProperty(ref _currentUser, value);
        }

        /// <summary>
        /// Whether debug mode is enabled (Daltetia.Session.CurrentSessionConfiguration.IsDebugMode).
        /// </summary>
        public bool IsDebugMode
        {
            get => _isDebugMode;
            set => SetProperty(ref _isDebugMode, value);
        }

        /// <summary>
        /// Whether FULL mode is enabled (Daltetia.Session.CurrentSessionConfiguration.IsFullMode).
        /// </summary>
        public bool IsFullMode
        {
            get => _isFullMode;
            set => SetProperty(ref _isFullMode, value);
        }

        /// <summary>
        /// Formatted start time display.
        /// </summary>
        public string StartTimeDisplay => _startTime.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Refresh flags from session configuration.
        /// </summary>
        public void RefreshFromSession()
        {
            IsDebugMode = Daltetia.Session.CurrentSessionConfiguration.IsDebugMode;
            IsFullMode = Daltetia.Session.CurrentSessionConfiguration.IsFullMode;
        }

        /// <summary>
        /// Refresh uptime display (call periodically).
        /// </summary>
        public void RefreshUptime()
        {
            // Uptime is recomputed on every read and has no setter, so bindings see a new value
            // only when this method raises it.
            RaisePropertyChanged(nameof(Uptime));
            RaisePropertyChanged(nameof(UptimeDisplay));
        }
    }
}
