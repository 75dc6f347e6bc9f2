using System;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Provides a string format for a <see cref="TimeSpan"/> instance in terms of short form identifiers for days, hous and minutes.
    /// </summary>
    [Export("shortform.timespan.formatter", typeof(ITimeSpanFormatterProvider)), PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class ShortTimeSpanFormatterProvider : ITimeSpanFormatterProvider
    {
        #region Methods
        /// <summary>
        /// Returns <paramref name="timespan"/> as string equivalents like <c>1hr 19mins</c> or <c>30mins</c>.
        /// </summary>
        /// <param name="timespan">
        /// Duration in question.
        /// </param>
        /// <returns>
        /// Text form sentence.
        /// </returns>
        public string ToString(TimeSpan timespan)
        {
            string description;

            // Below 60 total minutes only the minutes part is shown, so 45 seconds reads "now" and
            // 59 minutes 30 seconds reads "59 mins".
            if (timespan.TotalMinutes < 60)
            {
                description = timespan.Minutes switch
                {
                    0 => "now",
                    1 => "1 m",
                    _ => $"{timespan.Minutes} mins"
                };
            }
            else if (timespan.Days > 0 && timespan.Hours > 0)
            {
                description = $"{timespan.Days} d {timespan.Hours} h";
            }
            else if (timespan.Hours > 0)
            {
                description = $"{timespan.Hours} h";
            }
            else if (timespan.Days > 0)
            {
                description = $"{timespan.Days} d";
            }
            else
                description = "error";

            return description;
        }
        #endregion
    }
}
