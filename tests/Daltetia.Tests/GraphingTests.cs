/*
 * Tests the frequency grid that EQ and crossover curves are drawn on, and the calculators whose
 * responses fill those curves. ResponseFreqRangeCollectionFactory builds one or more log-spaced
 * frequency slices, and a FrequencyResponseCollection is laid over one slice. The curve is then
 * filled either with Initialize, from FIR taps run through FiniteImpulseResponseCalculator, or
 * with Evaluate, from biquads given by the bell and crossover calculators. The tests read
 * responses in dB at chosen grid points, and they check refused arguments against the library's
 * own message resources.
 */
using System;
using System.Linq;
using System.Resources;
using Daltetia.Graphing.Services;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J14: the EQ and crossover curves are drawn from the responses these calculators give over a log-spaced range.</summary>
    public class GraphingTests
    {
        /// <summary>
        /// The argument tests expect each exception message to begin with one of these resource
        /// strings, formatted where needed, and not with literal text.
        /// </summary>
        static readonly ResourceManager Messages = new ResourceManager("Daltetia.Graphing.Services.Resources.ExceptionMessages", typeof(ResponseFreqRangeCollectionFactory).Assembly);

        /// <summary>The host's EQ range (800 steps, 96 kHz, from 10 Hz, cut at 20 kHz), with 1 kHz put on the grid.</summary>
        static ResponseFreqRangeCollection EqRange() => new ResponseFreqRangeCollectionFactory().Create(800, 96000, 10, new[] { 1000, 20000 }).ToList()[1];

        /// <summary>
        /// Each call builds a new range and a new curve, so no test sees responses left by another.
        /// </summary>
        static FrequencyResponseCollection EqCurve() => new FrequencyResponseCollection("curve", EqRange());

        /// <summary>
        /// Single with exact equality throws unless exactly one grid point equals the frequency;
        /// 1000 works only because that split point sits on the EQ grid.
        /// </summary>
        static double At(FrequencyResponseCollection curve, double frequency) => curve.Single(i => i.Frequency == frequency).Response;

        [Fact]
        public void Range_factory_refuses_bad_arguments()
        {
            // The three-argument Create takes step count, start and end frequency; the
            // four-argument form adds the sample rate after the step count.
            var factory = new ResponseFreqRangeCollectionFactory();

            // Three steps is refused, and the message formats the GreaterThanValue template with
            // 4, the bound the step count is checked against.
            var steps = Assert.Throws<ArgumentOutOfRangeException>(() => factory.Create(3, 20, 20000));
            Assert.Equal("stepCount", steps.ParamName);
            Assert.StartsWith(string.Format(Messages.GetString("GreaterThanValue"), "4"), steps.Message);

            // A zero sample rate is refused and is named in ParamName.
            Assert.Equal("sampleRate", Assert.Throws<ArgumentOutOfRangeException>(() => factory.Create(10, 0, 20, 20000)).ParamName);
            // A start frequency equal to the end (20000 to 20000) is refused.
            Assert.StartsWith(Messages.GetString("StartFreqMustBeLessThanEndFreq"),
                              Assert.Throws<ArgumentOutOfRangeException>(() => factory.Create(10, 20000, 20000)).Message);

            // A repeated split point (20000 twice) is refused with a plain ArgumentException, not
            // an out-of-range one.
            Assert.StartsWith(Messages.GetString("DuplicateFrequencyPointsNotAllowed"),
                              Assert.Throws<ArgumentException>(() => factory.Create(800, 96000, 10, new[] { 20000, 25590, 20000 })).Message);
            // A split point equal to the 10 Hz start frequency is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.Create(800, 96000, 10, new[] { 10, 20000 }));
        }

        [Fact]
        public void Range_is_geometric_to_the_exact_end_and_split_points_give_nested_slices()
        {
            // Ten points from 20 Hz to 20 kHz.
            var range = new ResponseFreqRangeCollectionFactory().Create(10, 20, 20000).ToList();

            Assert.Equal(10, range.Count);
            Assert.Equal(20, range[0].Frequency);
            Assert.Equal(20000, range[9].Frequency);
            // The 20 to 20000 span is a factor of 1000 over nine intervals, so each step
            // multiplies by 1000^(1/9), about 2.154, and the last point lands exactly on 20000.
            var ratio = System.Math.Pow(1000, 1.0 / 9);
            for (var i = 1; i < 10; i++)
            {
                Assert.Equal(ratio, range[i].Frequency / range[i - 1].Frequency, 6);
                // Step holds the point's index in the range.
                Assert.Equal(i, range[i].Step);
            }

            // Split points go in unsorted; the slices come back ordered by end frequency, 20000
            // first, all starting at 10 Hz.
            var slices = new ResponseFreqRangeCollectionFactory().Create(800, 96000, 10, new[] { 25590, 20000 }).ToList();

            Assert.Equal(2, slices.Count);
            Assert.Equal(new[] { 10, 10 }, slices.Select(s => s.StartFrequency));
            Assert.Equal(new[] { 20000, 25590 }, slices.Select(s => s.EndFrequency));
            // The widest slice holds all 800 steps.
            Assert.Equal(800, slices[1].Steps);
            // The narrower slice equals the first part of the wider one, so a split point splits
            // one grid rather than making a second grid.
            Assert.Equal(slices[0].ToList(), slices[1].Take(slices[0].Steps).ToList());
            Assert.Equal(Enumerable.Range(0, 800), slices[1].Select(i => i.Step));
        }

        [Fact]
        public void Lookups_take_the_point_strictly_beyond_and_fall_back_to_the_ends()
        {
            var range = new ResponseFreqRangeCollectionFactory().Create(10, 20, 20000);
            var points = range.ToList();

            // A frequency between points 3 and 4 gives point 4.
            Assert.Same(points[4], range.FindAfterOrDefault((points[3].Frequency + points[4].Frequency) / 2));
            // A frequency exactly on point 3 still gives point 4, because the lookup wants a point
            // strictly above.
            Assert.Same(points[4], range.FindAfterOrDefault(points[3].Frequency));
            // Past the end, the last point is returned rather than null.
            Assert.Same(points[9], range.FindAfterOrDefault(30000));

            // FindOrDefault gives the point strictly below, so a query exactly on point 4 returns
            // point 3.
            Assert.Same(points[3], range.FindOrDefault(points[4].Frequency));
            // Below the start it falls back to the first point.
            Assert.Same(points[0], range.FindOrDefault(5));

            // Beyond the range nothing follows, and the two preceding items come nearest first:
            // point 9, then point 8.
            var past = range.FindNeigbours(30000, 2);
            Assert.Empty(past.ConsecutiveItems);
            Assert.Equal(new[] { points[9], points[8] }, past.PrecedingItems);
        }

        [Fact]
        public void Fir_taps_fill_the_curve_and_a_response_of_the_wrong_length_is_refused()
        {
            var range = EqRange();
            var curve = new FrequencyResponseCollection("fir", range);
            var altered = 0;
            // Counts Altered events, to show when Initialize publishes a change.
            curve.Altered += (s, e) => altered++;

            // a pure delay passes every frequency unchanged, whichever tap holds it
            curve.Initialize(new FiniteImpulseResponseCalculator(range).Calc(new[] { 0.0, 0.0, 1.0 }, 20));
            // A single unit tap has magnitude 1 at every frequency, which is 0 dB within six
            // decimals.
            Assert.All(curve, i => Assert.Equal(0, i.Response, 6));
            // One Initialize raises Altered exactly once.
            Assert.Equal(1, altered);

            // One value fewer than the curve has points is refused.
            Assert.Throws<InvalidOperationException>(() => curve.Initialize(Enumerable.Repeat(5.0, curve.Count - 1)));
            // After the refusal the earlier responses remain and no Altered event fires.
            Assert.All(curve, i => Assert.Equal(0, i.Response, 6));
            Assert.Equal(1, altered);
        }

        [Fact]
        public void Bell_peaks_at_its_gain_on_its_frequency_and_a_boost_under_a_tenth_of_a_dB_passes_through()
        {
            var curve = EqCurve();
            var bell = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());

            // A 6 dB bell at 1000 Hz.
            curve.Evaluate(bell.Calc(1000, 6, 1));
            // The response at 1000 Hz equals the gain within two decimals.
            Assert.Equal(6, At(curve, 1000), 2);
            // The highest point of the whole curve is the 1000 Hz point.
            Assert.Equal(1000, curve.OrderByDescending(i => i.Response).First().Frequency);
            // Far from the centre, at 10 Hz, the bell is back to 0 dB within one decimal.
            Assert.Equal(0, curve.First().Response, 1);

            // Evaluate replaces the earlier response; were it added to the boost, the minimum
            // would sit near 0 rather than at -6.
            curve.Evaluate(bell.Calc(1000, -6, 1));
            Assert.Equal(-6, curve.Min(i => i.Response), 2);

            // Gains of ±0.05 dB give one unity biquad (1, 0, 0, 0, 0) instead of a bell.
            Assert.Equal(new[] { new Biquad(1, 0, 0, 0, 0) }, bell.Calc(1000, 0.05, 1));
            Assert.Equal(new[] { new Biquad(1, 0, 0, 0, 0) }, bell.Calc(1000, -0.05, 1));
        }

        [Theory]
        [InlineData(XoverShape.Butterworth2, false, -3.01)]
        [InlineData(XoverShape.Butterworth2, true, -3.01)]
        [InlineData(XoverShape.LR4, false, -6.02)]
        [InlineData(XoverShape.LR4, true, -6.02)]
        public void Crossover_passes_its_side_and_sits_at_the_alignment_level_on_the_cutoff(XoverShape shape, bool isHighPass, double atCutoff)
        {
            var curve = EqCurve();
            // Arguments are shape, high-pass flag, isOffAtEnd (false here), 1000 Hz cutoff and 0
            // dB gain.
            var coefficients = new XoverCoefficientsCalculator(new BiquadConformalMapFactory()).Calc(shape, isHighPass, false, 1000, 0);

            curve.Evaluate(coefficients);

            // Both shapes come back as four biquads.
            Assert.Equal(4, coefficients.Length);
            // At the cutoff, Butterworth2 sits at -3.01 dB and LR4 at -6.02 dB.
            Assert.Equal(atCutoff, At(curve, 1000), 2);
            // The pass band is checked at the grid end on the filter's open side, the stop band at
            // the other end.
            var pass = isHighPass ? curve.Last() : curve.First();
            var stop = isHighPass ? curve.First() : curve.Last();
            Assert.Equal(0, pass.Response, 1);
            Assert.True(stop.Response < -50, $"stop band at {stop.Frequency} Hz is {stop.Response} dB");
        }

        [Fact]
        public void Crossover_at_the_range_ends_passes_its_gain_or_mutes_when_off_at_end()
        {
            var curve = EqCurve();
            var xover = new XoverCoefficientsCalculator(new BiquadConformalMapFactory());

            // With isOffAtEnd, a low-pass set at 25 kHz, above the 20 kHz grid end, becomes a flat
            // 3 dB gain.
            curve.Evaluate(xover.Calc(XoverShape.LR4, false, true, 25000, 3));
            Assert.All(curve, i => Assert.Equal(3, i.Response, 6));
            // Likewise, a high-pass at 20 Hz becomes a flat 3 dB gain.
            curve.Evaluate(xover.Calc(XoverShape.LR4, true, true, 20, 3));
            Assert.All(curve, i => Assert.Equal(3, i.Response, 6));

            // A low-pass at the low end mutes instead, giving -1000 dB at every point.
            curve.Evaluate(xover.Calc(XoverShape.LR4, false, true, 20, 0));
            Assert.All(curve, i => Assert.Equal(-1000, i.Response));
            // A high-pass at the high end mutes in the same way.
            curve.Evaluate(xover.Calc(XoverShape.LR4, true, true, 25000, 0));
            Assert.All(curve, i => Assert.Equal(-1000, i.Response));

            // Without isOffAtEnd the same 20 Hz low-pass is an ordinary filter, so 10 Hz is still
            // above -10 dB.
            curve.Evaluate(xover.Calc(XoverShape.LR4, false, false, 20, 0));
            Assert.True(curve.First().Response > -10, "a low-pass at 20 Hz is muted without isOffAtEnd");
        }
    }
}
