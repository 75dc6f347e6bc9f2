/*
 * Holds fixed axis bounds for the charts and turns a list of time-series offsets into short axis
 * labels such as "Now", "15m", "2h:30m" or "1d:4h".
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.FullMode.Module.Helpers
{
    /// <summary>
    /// Shared chart axis constants and time-axis label helpers.
    /// </summary>
    public static class ChartHelper
    {
        public const int GarsanixTemperatureMax = 20000;
        public const int GarsanixTransformerTempMax = 30000;
        public const int GarsanixCurrentMax = 10000;
        public const int GarsanixPowerMin = 8000;
        public const int GarsanixPowerMax = 17908;
        public const int GarsanixImpedanceMin = -1204;
        public const int GarsanixImpedanceMax = 5204;
        public const int SupplyVoltageMin = 50;
        public const int SupplyVoltageMax = 400;
        public const int TemperatureMin = 0;
        public const int TemperatureMax = 100;
        public const int TransformerTempMax = 150;
        public const int CurrentMax = 50;
        public const int PowerDisplayMin = 200;
        public const int PowerDisplayMax = 20000;
        public const int ImpedanceMin = 0;
        public const int ImpedanceMax = 16;
        public const int GainMax = 50;
        public const int ProtectReasonMax = 10;

        /// <summary>
        /// Create time-axis labels for a given time series
        /// </summary>
        /// <param name="timeSeries">Time series data</param>
        /// <returns>Array of formatted time strings</returns>
        public static string[] CreateTimeAxisLabels(List<ITimeSeriesItem> timeSeries)
        {
            // Null or empty input returns an empty array, never null.
            if (timeSeries == null || timeSeries.Count == 0)
            {
                return new string[0];
            }

            string[] timeAxis = new string[timeSeries.Count];
            for (int i = 0; i < timeSeries.Count; i++)
            {
                TimeSpan time = timeSeries[i].Time;

                // Only an exact zero span gives "Now". A 30-second span has TotalMinutes 0.5, so
                // it falls through to the next branch and prints "0m".
                if (time.TotalMinutes == 0)
                {
                    timeAxis[i] = "Now";
                }
                else if (time.TotalHours < 1)
                {
                    // The cast truncates rather than rounds, so 59.9 minutes prints as "59m".
                    timeAxis[i] = $"{(int)time.TotalMinutes}m";
                }
                else if (time.TotalDays < 1)
                {
                    // Seconds are dropped here. For example, 2h30m45s gives "2h:30m", and exactly
                    // 3 hours gives "3h".
                    if (time.Minutes == 0)
                        timeAxis[i] = $"{time.Hours}h";
                    else
                        timeAxis[i] = $"{time.Hours}h:{time.Minutes}m";
                }
                else // More than 1 day
                {
                    // Minutes are dropped at this scale. For example, 1 day 4h 20m gives "1d:4h",
                    // and 1 day 0h 45m gives "1d".
                    if (time.Hours == 0)
                        timeAxis[i] = $"{time.Days}d";
                    else
                        timeAxis[i] = $"{time.Days}d:{time.Hours}h";
                }
            }

            return timeAxis;
        }
    }
}
