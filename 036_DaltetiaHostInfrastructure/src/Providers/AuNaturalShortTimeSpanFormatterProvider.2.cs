/*
 * Builds a short text for a TimeSpan from its days, hours and minutes, in that order. One
 * StringBuilder is reused by the instance. Each part goes through Append, which skips zeros and
 * picks either a singular text or a formatted plural text.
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
        /// <summary>
        /// Cleared at the start of every ToString call, so one instance must not format two spans
        /// at the same time.
        /// </summary>
        private readonly StringBuilder _s;

        public AuNaturalShortTimeSpanFormatterProvider()
        {
            _s = new StringBuilder();
        }

        /// <summary>
        /// Zero adds nothing, 1 uses the singular text, and any other value, negatives included,
        /// goes through the plural format. A space is added only when text already precedes the
        /// part. For example, 0 days, 2 hours and 1 minute gives the hours text, a space, then the
        /// one-minute text.
        /// </summary>
        private void Append(int value, Func<int, string> plural, Func<string> singular)
        {
            switch (value)
            {
                case 0:
                    break;
                case 1:
                    if (_s.Length == 0)
                    {
                        _s.Append(singular());
                        break;
                    }
                    _s.Append(" ");
                    _s.Append(singular());
                    break;
                default:
                    if (_s.Length == 0)
                    {
                        _s.Append(plural(value));
                        break;
                    }
                    _s.Append(" ");
                    _s.Append(plural(value));
                    break;
            }
        }

        public string ToString(TimeSpan timespan)
        {
            _s.Clear();
            Append(timespan.Days, t => string.Format(EndUserMessages.DaysFmt, t), () => EndUserMessages.OneDay);
            Append(timespan.Hours, t => string.Format(EndUserMessages.HoursFmt, t), () => EndUserMessages.OneHour);
            Append(timespan.Minutes, t => string.Format(EndUserMessages.MinutesFmt, t), () => EndUserMessages.OneMinute);
            // Seconds and smaller parts are ignored, so a span under one minute gives an empty
            // string.
            return _s.ToString();
        }
    }
}
