/*
 * Formats a span as days and hours when both are non-zero, as hours when only hours are non-zero,
 * and otherwise as total whole minutes.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export("longform.timespan.formatter", typeof(ITimeSpanFormatterProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class LongTimeSpanFormatterProvider : ITimeSpanFormatterProvider
    {
        public String ToString(TimeSpan timespan)
        {
            // This is the fallback. For example, 2 days, 0 hours and 30 minutes gives "2910
            // minutes", because TotalMinutes also counts the days.
            String s = String.Format("{0} minutes", (Int32) timespan.TotalMinutes);

            if (timespan.Days > 0 && timespan.Hours > 0)
            {
                s = $"{timespan.Days} days {timespan.Hours} hours";
            }
            else if (timespan.Hours > 0)
            {
                s = $"{timespan.Hours} hours";
            }

            return s;
        }
    }
}
