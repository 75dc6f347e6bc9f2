using System;
using System.Linq;
using Prism.Mvvm;

namespace Daltetia.FullMode.Module.Models
{
    /// <summary>
    /// Lightweight device info model for NetworkView table binding.
    /// Separate from DeviceInfo to avoid coupling with data persistence.
    /// </summary>
    public class NetworkDeviceInfo : BindableBase
    {
        private string _deviceName;
        private string _modelName;
        private uint _deviceHandle;
        private bool _isConnected;
        private bool _isUnavailable;
        private DateTime _lastSeen;
        private bool _isVirtual;
        private int _firmwareVersion;

        public NetworkDeviceInfo(Daltetia.IO.IDevice device, bool isVirtual)
        {
            // A null device leaves every field at its default: names are null rather than
            // "Unknown", the handle is 0 and LastSeen is DateTime.MinValue, which displays as
            // "00:00:00".
            if (device == null) return;

            // Fields are written directly, so construction raises no change notifications.
            _deviceName = device.DeviceInfo?.DeviceName ?? "Unknown";
            _modelName = device.DeviceInfo?.OemModelName ?? "Unknown Model";
            _deviceHandle = device.DeviceInfo?.DeviceHandle ?? 0;
            _firmwareVersion = device.DeviceInfo?.FirmwareVersion ?? 0;
            _isConnected = device.IsConnected();
            _isUnavailable = device.IsUnavailable;
            // LastSeen starts as the local time at construction.
            _lastSeen = DateTime.Now;
            _isVirtual = isVirtual;
        }

        /// <summary>
        /// Device name.
        /// </summary>
        public string DeviceName
        {
            get => _deviceName;
            set => SetProperty(ref _deviceName, value);
        }

        /// <summary>
        /// Model name from OEM device info.
        /// </summary>
        public string ModelName
        {
            get => _modelName;
            set => SetProperty(ref _modelName, value);
        }

        /// <summary>
        /// Device handle.
        /// </summary>
        public uint DeviceHandle
        {
            get => _deviceHandle;
            set => SetProperty(ref _deviceHandle, value);
        }

        /// <summary>
        /// Firmware version.
        /// </summary>
        public int FirmwareVersion
        {
            get => _firmwareVersion;
            set => SetProperty(ref _firmwareVersion, value);
        }

        /// <summary>
        /// Whether the device is currently connected/responsive.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                // The dependent display properties are raised only when the value actually
                // changes.
                if (SetProperty(ref _isConnected, value))
                {
                    RaisePropertyChanged(nameof(ConnectionDisplay));
                    RaisePropertyChanged(nameof(StatusColor));
                }
            }
        }

        /// <summary>
        /// Whether the device is marked unavailable.
        /// </summary>
        public bool IsUnavailable
        {
            get => _isUnavailable;
            set
            {
                if (SetProperty(ref _isUnavailable, value))
                {
                    RaisePropertyChanged(nameof(ConnectionDisplay));
                    RaisePropertyChanged(nameof(StatusColor));
                }
            }
        }

        /// <summary>
        /// Last time this device was seen/discovered.
        /// </summary>
        public DateTime LastSeen
        {
            get => _lastSeen;
            set
            {
                if (SetProperty(ref _lastSeen, value))
                {
                    RaisePropertyChanged(nameof(LastSeenDisplay));
                }
            }
        }

        /// <summary>
        /// Whether this is a virtual device vs a real physical device.
        /// </summary>
        public bool IsVirtual
        {
            get => _isVirtual;
            set => SetProperty(ref _isVirtual, value);
        }

        /// <summary>
        /// Formatted last-seen display string (HH:mm:ss).
        /// </summary>
        public string LastSeenDisplay => _lastSeen.ToString("HH:mm:ss");

        /// <summary>
        /// Human-readable connection status.
        /// </summary>
        public string ConnectionDisplay
        {
            get
            {
                // Unavailable takes precedence over the connected flag, both here and in
                // StatusColor.
                if (IsUnavailable) return "Unavailable";
                return IsConnected ? "Connected" : "Disconnected";
            }
        }

        /// <summary>
        /// Device type display: "Physical" or "Virtual".
        /// </summary>
        public string DeviceTypeDisplay => IsVirtual ? "Virtual" : "Physical";

        /// <summary>
        /// Hex-formatted device handle for display.
        /// </summary>
        public string HandleDisplay => $"0x{DeviceHandle:X8}";

        /// <summary>
        /// Foreground color hex string for status display.
        /// </summary>
        public string StatusColor
        {
            get
            {
                // Amber for unavailable, green for connected and red for disconnected. These are
                // the same hex values as DeviceHealthSummary uses for Warning, Healthy and
                // Critical.
                if (IsUnavailable) return "#FFFFA000";
                return IsConnected ? "#FF4CAF50" : "#FFD32F2F";
            }
        }
    }
}
