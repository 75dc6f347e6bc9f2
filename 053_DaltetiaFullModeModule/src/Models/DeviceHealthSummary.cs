using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace Daltetia.FullMode.Module.Models
{
    /// <summary>
    /// Aggregated device health metrics for the panel view.
    /// Provides summary statistics across all discovered devices.
    /// </summary>
    public class DeviceHealthSummary : BindableBase
    {
        private int _totalDevices;
        private int _healthyDevices;
        private int _warningDevices;
        private int _criticalDevices;
        private int _totalOverTempEvents;
        private int _totalBrownoutEvents;
        private int _totalOverPowerEvents;
        private int _totalFanIssues;
        private double _avgHeatsinkTemp;
        private double _avgDspTemp;
        private double _maxHeatsinkTemp;
        private double _maxDspTemp;

        /// <summary>
        /// Total number of devices monitored.
        /// </summary>
        public int TotalDevices
        {
            get => _totalDevices;
            set => SetProperty(ref _totalDevices, value);
        }

        /// <summary>
        /// Number of devices in normal operating state.
        /// </summary>
        public int HealthyDevices
        {
            get => _healthyDevices;
            set => SetProperty(ref _healthyDevices, value);
        }

        /// <summary>
        /// Number of devices with warning-level issues.
        /// </summary>
        public int WarningDevices
        {
            get => _warningDevices;
            set => SetProperty(ref _warningDevices, value);
        }

        /// <summary>
        /// Number of devices with critical issues.
        /// </summary>
        public int CriticalDevices
        {
            get => _criticalDevices;
            set => SetProperty(ref _criticalDevices, value);
        }

        /// <summary>
        /// Total over-temperature events across all devices.
        /// </summary>
        public int TotalOverTempEvents
        {
            get => _totalOverTempEvents;
            set => SetProperty(ref _totalOverTempEvents, value);
        }

        /// <summary>
        /// Total brownout events across all devices.
        /// </summary>
        public int TotalBrownoutEvents
        {
            get => _totalBrownoutEvents;
            set => SetProperty(ref _totalBrownoutEvents, value);
        }

        /// <summary>
        /// Total over-power events across all devices.
        /// </summary>
        public int TotalOverPowerEvents
        {
            get => _totalOverPowerEvents;
            set => SetProperty(ref _totalOverPowerEvents, value);
        }

        /// <summary>
        /// Total fan issues (underspeed events) across all devices.
        /// </summary>
        public int TotalFanIssues
        {
            get => _totalFanIssues;
            set => SetProperty(ref _totalFanIssues, value);
        }

        /// <summary>
        /// Average heatsink temperature across all devices.
        /// </summary>
        public double AvgHeatsinkTemp
        {
            get => _avgHeatsinkTemp;
            set => SetProperty(ref _avgHeatsinkTemp, value);
        }

        /// <summary>
        /// Average DSP temperature across all devices.
        /// </summary>
        public double AvgDspTemp
        {
            get => _avgDspTemp;
            set => SetProperty(ref _avgDspTemp, value);
        }

        /// <summary>
        /// Maximum heatsink temperature across all devices.
        /// </summary>
        public double MaxHeatsinkTemp
        {
            get => _maxHeatsinkTemp;
            set => SetProperty(ref _maxHeatsinkTemp, value);
        }

        /// <summary>
        /// Maximum DSP temperature across all devices.
        /// </summary>
        public double MaxDspTemp
        {
            get => _maxDspTemp;
            set => SetProperty(ref _maxDspTemp, value);
        }

        /// <summary>
        /// Overall system status: "Healthy", "Warning", "Critical".
        /// Critical takes precedence over warning.
        /// </summary>
        public string OverallStatus
        {
            get
            {
                // Critical and warning counts are checked before the zero-device case. "No
                // Devices" falls through to the grey default colour.
                if (CriticalDevices > 0) return "Critical";
                if (WarningDevices > 0) return "Warning";
                if (TotalDevices == 0) return "No Devices";
                return "Healthy";
            }
        }

        /// <summary>
        /// Status color hex string for display.
        /// </summary>
        public string StatusColor
        {
            get
            {
                switch (OverallStatus)
                {
                    case "Critical": return "#FFD32F2F";
                    case "Warning": return "#FFFFA000";
                    case "Healthy": return "#FF4CAF50";
                    default: return "#FF9E9E9E";
                }
            }
        }

        /// <summary>
        /// Updates summary from a collection of device health data.
        /// Filters out archive files to only include physical devices.
        /// </summary>
        public void UpdateFromDevices(IEnumerable<DeviceInfo> devices)
        {
            // Single enumeration with immediate ToList() to avoid multiple enumeration
            var deviceList = devices.Where(d => !d.IsArchive).ToList();

            // Only non-archive devices are counted. A null devices argument makes Where throw
            // ArgumentNullException.
            TotalDevices = deviceList.Count;

            // TotalDevices is already 0 here. ResetToZero leaves it alone and clears every other
            // figure.
            if (TotalDevices == 0)
            {
                ResetToZero();
                return;
            }

            // The over-temp total adds heatsink over-temperature events and DspTempCount.
            TotalOverTempEvents = deviceList.Sum(d => d.HeatsinkOverTemperatureEvents + d.DspTempCount);
            TotalBrownoutEvents = deviceList.Sum(d => d.BrownoutEvents);
            TotalOverPowerEvents = deviceList.Sum(d => d.OverPowerEvents);
            // All four underspeed counters add to this total, but only the ...4 counters affect
            // classification below.
            TotalFanIssues = deviceList.Sum(d => d.FanFastUnderspeeds4 + d.FanSlowUnderspeeds4 +
                                                  d.FanFastUnderspeeds9 + d.FanSlowUnderspeeds9);

            // Pre-compute temperature lists for efficient calculation
            var heatsinkTemps = deviceList.Where(d => d.HeatsinkTemp > 0).Select(d => d.HeatsinkTemp).ToList();
            // Readings of zero or below are left out so they do not pull the averages down. With
            // no positive readings, the average and max stay 0.
            var dspTemps = deviceList.Where(d => d.DspTemp > 0).Select(d => d.DspTemp).ToList();

            AvgHeatsinkTemp = heatsinkTemps.Any() ? heatsinkTemps.Average() : 0;
            AvgDspTemp = dspTemps.Any() ? dspTemps.Average() : 0;
            MaxHeatsinkTemp = heatsinkTemps.Any() ? heatsinkTemps.Max() : 0;
            MaxDspTemp = dspTemps.Any() ? dspTemps.Max() : 0;

            // Health classification based on temp thresholds and event counts
            // Critical: high temps, many over-temp events, or many over-power events
            // Warning: elevated temps or moderate event counts
            // Healthy: normal operation
            Func<DeviceInfo, bool> isCritical = d =>
                d.HeatsinkTemp > 85.0 || d.DspTemp > 85.0 ||
                d.HeatsinkOverTemperatureEvents > 10 ||
                d.OverPowerEvents > 10;

            // A device is critical if either temperature is above 85 or it has more than 10
            // heatsink over-temp or over-power events.
            CriticalDevices = deviceList.Count(isCritical);

            // Critical devices are excluded here, so each device falls into exactly one class. A
            // temperature of 85.0 is a warning, 85.1 is critical and 70.0 is neither.
            WarningDevices = deviceList.Count(d => !isCritical(d) && (
                (d.HeatsinkTemp > 70.0 && d.HeatsinkTemp <= 85.0) ||
                (d.DspTemp > 70.0 && d.DspTemp <= 85.0) ||
                (d.HeatsinkOverTemperatureEvents > 0 && d.HeatsinkOverTemperatureEvents <= 10) ||
                d.BrownoutEvents > 5 ||
                d.FanFastUnderspeeds4 > 5 || d.FanSlowUnderspeeds4 > 5));

            // Healthy is the remainder. For example, 10 devices with 2 critical and 3 warning
            // gives 5 healthy.
            HealthyDevices = TotalDevices - CriticalDevices - WarningDevices;

            // Notify all computed properties
            RaisePropertyChanged(nameof(OverallStatus));
            // OverallStatus and StatusColor have no backing field, so setting the counts does not
            // notify them. They are raised here by hand.
            RaisePropertyChanged(nameof(StatusColor));
        }

        /// <summary>
        /// TotalDevices is not reset here; UpdateFromDevices sets it before calling this.
        /// </summary>
        private void ResetToZero()
        {
            HealthyDevices = 0;
            WarningDevices = 0;
            CriticalDevices = 0;
            TotalOverTempEvents = 0;
            TotalBrownoutEvents = 0;
            TotalOverPowerEvents = 0;
            TotalFanIssues = 0;
            AvgHeatsinkTemp = 0;
            AvgDspTemp = 0;
            MaxHeatsinkTemp = 0;
            MaxDspTemp = 0;
            RaisePropertyChanged(nameof(OverallStatus));
            RaisePropertyChanged(nameof(StatusColor));
        }
    }
}
