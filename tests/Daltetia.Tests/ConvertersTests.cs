/*
 * Tests the text converters for frequency, bandwidth, delay and temperature. Each one reads typed
 * text into a number and formats a number back into text. Every assertion runs under a thread
 * culture that is set for it and restored afterwards. The last test runs in both en-US and de-DE,
 * so a dot or a comma is read the same way whatever the thread culture.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Daltetia.Core.Converters;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Core.Converters: typed frequency and bandwidth text turned into values and back. The
    /// IMultiValueConverter classes (frequency "Out" limits, impedance "Any") need PresentationFramework, which Mono lacks.</summary>
    public class ConvertersTests
    {
        /// <summary>
        /// This culture is passed to the parser as an explicit argument, separately from the
        /// thread's current culture.
        /// </summary>
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        static void InInvariantCulture(Action action) => InCulture(CultureInfo.InvariantCulture, action);

        /// <summary>
        /// The previous culture is restored in `finally`, so a failing assertion cannot leave
        /// another culture on a thread that later tests reuse.
        /// </summary>
        static void InCulture(CultureInfo current, Action action)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = current;
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void Frequency_text_reads_plain_hz_and_k_shorthand()
        {
            InInvariantCulture(() =>
            {
                Assert.Equal(440.0, FrequencyStringParser.ToFrequency("440 Hz", Invariant));
                Assert.Equal(12000.0, FrequencyStringParser.ToFrequency("12k", Invariant));
                // Here `k` acts as the decimal mark: 1k2 is 1.2 thousand, so 1200 Hz.
                Assert.Equal(1200.0, FrequencyStringParser.ToFrequency("1k2", Invariant));
                // A leading `.` is accepted: .3 × 1000 = 300 Hz.
                Assert.Equal(300.0, FrequencyStringParser.ToFrequency(".3k", Invariant));
                // Unreadable or blank text gives back the `UnsetValue` singleton instead of
                // throwing.
                Assert.Same(DependencyProperty.UnsetValue, FrequencyStringParser.ToFrequency("loud", Invariant));
                Assert.Same(DependencyProperty.UnsetValue, FrequencyStringParser.ToFrequency(" ", Invariant));
            });
        }

        [Fact]
        public void Frequency_shows_hz_below_1000_and_kHz_with_two_decimals_rounded_whole()
        {
            InInvariantCulture(() =>
            {
                Assert.Equal("440Hz", FrequencyStringFormatter.Parse(440.0, Invariant));
                // 1999.6 Hz reaches the kHz branch and is shown with two decimals as 2.00kHz.
                Assert.Equal("2.00kHz", FrequencyStringFormatter.Parse(1999.6, Invariant));
                // A string input, as opposed to a double, is not formatted and yields
                // `UnsetValue`.
                Assert.Same(DependencyProperty.UnsetValue, FrequencyStringFormatter.Parse("440", Invariant));
            });
        }

        [Fact]
        public void Bandwidth_is_read_in_the_typed_or_selected_unit_as_octaves_and_shown_in_the_selected_unit()
        {
            var converter = new BandwidthDisplayConverter();

            InInvariantCulture(() =>
            {
                // A unit typed in the text (`q`) wins over the selected unit (`Octave`). A Q of
                // 1.4142 maps to 1 octave, compared to three decimals.
                Assert.Equal(1.0, converter.ConvertToOctave("1.4142 q", "Octave"), 3);
                Assert.Equal(2.0, converter.ConvertToOctave("2 oct", "Q"));
                // With no unit in the text, the selected unit decides how the number is read.
                Assert.Equal(2.0, converter.ConvertToOctave("2", "Octave"));
                Assert.Equal(1.0, converter.ConvertToOctave("1.4142", "Q"), 3);

                // The number of decimals follows the value and unit: 1 octave is shown as 1.414 Q,
                // 0.5 as 0.50 oct, and 2 as 2 oct.
                Assert.Equal("1.414 Q", converter.ConvertToUserSpecifiedUnits(1.0, "Q"));
                Assert.Equal("0.50 oct", converter.ConvertToUserSpecifiedUnits(0.5, "Octave"));
                Assert.Equal("2 oct", converter.ConvertToUserSpecifiedUnits(2.0, "Octave"));
                // Unlike the frequency parser, unreadable bandwidth text throws `FormatException`
                // rather than returning `UnsetValue`.
                Assert.Throws<FormatException>(() => converter.ConvertToOctave("wide", "Q"));
            });
        }

        [Fact]
        public void Typed_decimals_read_the_same_with_a_dot_or_a_comma_in_either_culture_and_a_Q_below_1_reads_back()
        {
            var bandwidth = new BandwidthDisplayConverter();
            var delay = new DelayTimeDisplayConverter();
            var temperature = new TemperatureConverter();

            // en-US uses a dot as its decimal separator and de-DE a comma. Trying both marks under
            // both cultures covers all four pairings.
            foreach (var culture in new[] { new CultureInfo("en-US"), new CultureInfo("de-DE") })
                InCulture(culture, () =>
                {
                    foreach (var mark in new[] { ".", "," })
                    {
                        Assert.Equal(1.5, delay.ConvertToMilliseconds($"1{mark}5 ms", "Time"), 9);
                        Assert.Equal(20.5, temperature.ConvertToCelsius($"20{mark}5", "Metric"), 9);
                        Assert.Equal(1.0, bandwidth.ConvertToOctave($"1{mark}4142 q", "Octave"), 3);
                        Assert.Equal(1890.0, (double)FrequencyStringParser.ToFrequency($"1{mark}89k", culture), 9);
                    }
                    // The `k` shorthand does not depend on the culture's decimal separator.
                    Assert.Equal(1200.0, (double)FrequencyStringParser.ToFrequency("1k2", culture), 9);

                    // Round trip: 2 octaves are formatted as Q text, which the test name places
                    // below 1, then read back with `Octave` selected. The `Q` in the text takes
                    // precedence. The tolerance is two decimals because the displayed Q is
                    // rounded.
                    Assert.Equal(2.0, bandwidth.ConvertToOctave(bandwidth.ConvertToUserSpecifiedUnits(2.0, "Q"), "Octave"), 2);
                });
        }
    }
}
