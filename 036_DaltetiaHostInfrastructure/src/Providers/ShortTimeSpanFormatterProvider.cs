/*
 * Formats a span compactly: under an hour as "now", "1 m" or a count of minutes, and otherwise as
 * days and hours.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export("shortform.timespan.formatter", typeof(ITimeSpanFormatterProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ShortTimeSpanFormatterProvider : ITimeSpanFormatterProvider
    {
        public String ToString(TimeSpan timespan)
        {
            // TotalMinutes includes the days, and seconds are dropped, so 59 seconds gives "now".
            if (timespan.TotalMinutes < 60)
            {
                switch (timespan.Minutes)
                {
                    case 0:
                        return "now";
                    case 1:
                        return "1 m";
                    default:
                        return $"{timespan.Minutes} mins";
                }
            }
            else if (timespan.Days > 0 && timespan.Hours > 0)
            {
                // For example, 1 day, 3 hours and 20 minutes gives "1 d 3 h". Minutes are dropped
                // once the span reaches an hour.
                return $"{timespan.Days} d {timespan.Hours} h";
            }
            else if (timespan.Hours > 0)
            {
                return $"{timespan.Hours} h";
            }
            else if (timespan.Days > 0)
            {
                // Whole days with zero hours. For example, 2 days, 0 hours and 45 minutes gives "2
                // d".
                return $"{timespan.Days} d";
            }

            return "error";
        }
    }
}
