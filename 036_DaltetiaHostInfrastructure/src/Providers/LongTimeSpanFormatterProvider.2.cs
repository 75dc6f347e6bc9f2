using System;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Provides a string format for a <see cref="TimeSpan"/> instance in terms of days, hous and minutes.
    /// </summary>
    [Export("longform.timespan.formatter", typeof(ITimeSpanFormatterProvider)), PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class LongTimeSpanFormatterProvider : ITimeSpanFormatterProvider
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
            // Under one hour the whole-minute count is shown, truncated, so 59.9 minutes reads "59
            // minutes".
            string description = $"{(int)timespan.TotalMinutes} minutes";
            // Days are shown only when the hours part is non-zero; exactly 3 days falls back to
            // the total minutes, "4320 minutes".
            if (timespan.Days > 0 && timespan.Hours > 0)
                description = $"{timespan.Days} days {timespan.Hours} hours";
            else if (timespan.Hours > 0)
                description = $"{timespan.Hours} hours";

            return description;
        }
        #endregion
    }
}
