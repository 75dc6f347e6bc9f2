/*
 * Formats a TimeSpan as its days, hours and minutes parts joined by single spaces, skipping any
 * part that is zero. A part of 1 uses the singular resource text and larger values use the
 * formatted plural text. ToString clears the StringBuilder field, then calls Append for days, then
 * hours, then minutes. Append adds a space before its text only when the buffer already holds
 * something. The builder is instance state reused by every call.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using Daltetia.Host.Infrastructure.Properties;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export("natural.short.form.timespan.formatter", typeof(ITimeSpanFormatterProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class AuNaturalShortTimeSpanFormatterProvider : ITimeSpanFormatterProvider
    {
        public AuNaturalShortTimeSpanFormatterProvider()
        {
            _s = new StringBuilder();
        }

        /// <summary>
        /// Zero adds nothing. For example, 2 days, 0 hours and 5 minutes gives DaysFmt(2), then one
        /// space, then MinutesFmt(5).
        /// </summary>
        private void Append(int value, Func<int, string> plural, Func<string> singular)
        {
            switch (value)
            {
                case 0:
                    break;
                case 1:
                    if (_s.Length == 0)
                        _s.Append(singular());
                    else
                    {
                        _s.Append(" ");
                        _s.Append(singular());
                    }

                    break;
                default:
                    if (_s.Length == 0)
                        _s.Append(plural(value));
                    else
                    {
                        _s.Append(" ");
                        _s.Append(plural(value));
                    }

                    break;
            }
        }

        private readonly StringBuilder _s;

        /// <summary>
        /// Seconds and smaller units are ignored, so any span under one minute yields an empty
        /// string.
        /// </summary>
        public String ToString(TimeSpan timespan)
        {
            _s.Clear();
            Append(timespan.Days, t => String.Format(EndUserMessages.DaysFmt, t), () => EndUserMessages.OneDay);
            Append(timespan.Hours, t => String.Format(EndUserMessages.HoursFmt, t), () => EndUserMessages.OneHour);
            Append(timespan.Minutes, t => String.Format(EndUserMessages.MinutesFmt, t), () => EndUserMessages.OneMinute);
            return _s.ToString();
        }
    }
}
