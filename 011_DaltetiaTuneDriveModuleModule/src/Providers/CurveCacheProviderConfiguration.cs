using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Daltetia.Tune.Charting;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Configuration for the Response Curve Cache
    /// </summary>
    sealed class CurveCacheProviderConfiguration
    {
        /// <summary>
        /// The period of time in seconds that a specific curve should be retained in memory after activity has paused.
        /// </summary>
        public int ExtensionTimeSecond { get; }


        /// <summary>
        /// The time interval after which the expiry of cache entries should be checked.
        /// </summary>
        public TimeSpan ScanPeriodSecond { get; }


        /// <summary>
        /// Initializes the <see cref="CurveCacheProviderConfiguration"/> class.
        /// </summary>
        public CurveCacheProviderConfiguration()
        {
            // When a debugger is attached, we use significantly shorter values compared
            // to when we are running in release mode outside of Visual Studio.
            if (Debugger.IsAttached)
            {
                ExtensionTimeSecond = 10;
                // The scan period is half the extension time, using integer division: 10 / 2 gives
                // a 5 s scan.
                ScanPeriodSecond = new TimeSpan(0, 0, ExtensionTimeSecond / 2);
                // The first check comes after 10 s here, compared with 30 s outside the debugger.
                DueTime = new TimeSpan(0, 0, 10);
                MaxEntries = 4;
            }
            else
            {
                ExtensionTimeSecond = 60;
                // 60 / 2 gives a 30 s scan, the same as DueTime. An odd extension time rounds
                // down, so 45 would give 22 s.
                ScanPeriodSecond = new TimeSpan(0, 0, ExtensionTimeSecond / 2);
                DueTime = new TimeSpan(0, 0, 30);
                MaxEntries = 30;
            }
        }


        /// <summary>
        /// Gets value indicating the initial delay before the timer starts checking for expired cache entries.
        /// </summary>
        /// <value>
        /// The start delay.
        /// </value>
        public TimeSpan DueTime { get; }


        /// <summary>
        /// Gets the limiit object count to reside inside cache at any given time.
        /// </summary>
        /// <value>
        /// The maximum entries.
        /// </value>
        public int MaxEntries { get; }
    }
}
