/*
 * Each test builds one Daltetia.Math helper, feeds it small fixed inputs and checks the result
 * against values worked out by hand. The Fourier pair is checked by a round trip, the FIR
 * upsampler by output length and tap sum, the Kaiser–Bessel window by its centre, ends and
 * symmetry, and the checksum and double comparer by direct results. No state is shared between
 * tests.
 */
using System;
using System.Linq;
using Daltetia.Math;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Math: the transforms and windows behind FIR upsampling, and the device checksum.</summary>
    public class MathTests
    {
        [Fact]
        public void Inverse_transform_of_the_transform_returns_the_samples()
        {
            // Seven samples, an odd length, so the transform is run on a size that is not a power
            // of two.
            var samples = new[] { 1.0, -2.0, 0.5, 3.0, 0.0, -1.25, 2.0 };

            var spectrum = new DiscreteFourierTransform().Parse(samples);
            var back = new InverseDiscreteFourierTransform().Parse(spectrum);

            // Bin 0 of a DFT is the plain sum of the samples: 1 - 2 + 0.5 + 3 + 0 - 1.25 + 2 =
            // 3.25, with no imaginary part for real input.
            Assert.Equal(samples.Sum(), spectrum[0].Re, 9);
            Assert.Equal(0, spectrum[0].Im, 9);
            for (var i = 0; i < samples.Length; i++)
            {
                Assert.Equal(samples[i], back[i].Re, 9);
                Assert.Equal(0, back[i].Im, 9);
            }
            // An empty input has no spectrum, so the transform rejects it instead of returning an
            // empty array.
            Assert.Throws<ArgumentException>(() => new DiscreteFourierTransform().Parse(new double[0]));
        }

        [Fact]
        public void Fir_upsampling_pads_an_odd_length_multiplies_the_length_keeps_the_dc_gain_and_crops_to_half_the_maximum()
        {
            var upSampler = new FirUpSamplingUsingFreqDomainZeroStuffing();
            var taps = new[] { 0.0, 0.05, 0.1, 0.2, 0.4, 1.0, 0.4, 0.2, 0.1, 0.05, 0.0 };

            var doubled = upSampler.Parse(taps, 2, 64);
            // 11 taps padded to 12, convolved with the 12-point window to 24, then doubled.
            Assert.Equal(48, doubled.Length);
            // The sum of the taps is the filter's gain at DC, so an equal sum shows that
            // upsampling did not scale the response.
            Assert.Equal(taps.Sum(), doubled.Sum(), 9);

            var longTaps = Enumerable.Range(0, 40).Select(i => i == 20 ? 1.0 : 0.01).ToArray();
            // Forty taps would come out longer than 64, so the result is cut to the given maximum
            // of 64.
            Assert.Equal(64, upSampler.Parse(longTaps, 2, 64).Length);

            Assert.Throws<ArgumentException>(() => upSampler.Parse(new double[0], 2, 64));
            // A factor of 1 is rejected as out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => upSampler.Parse(taps, 1, 64));
        }

        [Fact]
        public void Fir_upsampling_crop_whose_left_taper_is_one_sample_long_gives_no_nan()
        {
            // 80 taps peaking at 46: after the 12-point window the peak sits at 51, so the cropped
            // response's left taper is 50 x 0.02 = 1 sample long.
            var taps = Enumerable.Range(0, 80).Select(i => i == 46 ? 1.0 : 0.01).ToArray();

            var upSampled = new FirUpSamplingUsingFreqDomainZeroStuffing().Parse(taps, 2, 128);

            Assert.Equal(128, upSampled.Length);
            Assert.DoesNotContain(upSampled, double.IsNaN);
        }

        [Fact]
        public void Kaiser_bessel_window_is_one_in_the_middle_and_one_over_I0_beta_at_the_ends_and_needs_two_points()
        {
            const double i0OfTwo = 2.2795853023360673;

            var window = new KaiserBesselWindowBuilder().Create(5, 2.0);

            // With 5 points the middle index is 2, where the window reaches its peak of 1.
            Assert.Equal(1.0, window[2], 9);
            // The ends fall to 1 / I0(beta); for beta = 2 that is 1 / 2.2795853… ≈ 0.4387.
            Assert.Equal(1 / i0OfTwo, window[0], 9);
            Assert.Equal(window[0], window[4], 12);
            Assert.Equal(window[1], window[3], 12);
            // A single point has no ends to taper to, so at least two points are required.
            Assert.Throws<ArgumentOutOfRangeException>(() => new KaiserBesselWindowBuilder().Create(1, 2.0));
        }

        [Fact]
        public void Checksum_adds_bytes_modulo_256_from_start_up_to_an_end_index()
        {
            var data = new byte[] { 0x10, 0xF0, 0x20, 0x05, 0x99 };
            var calc = new CheckSumCalculator();

            // Whole array: 0x10 + 0xF0 = 0x100 wraps to 0x00, then + 0x20 + 0x05 + 0x99 = 0xBE.
            Assert.Equal(0xBE, calc.Parse(data));
            // Indices 2 up to but not including 4: 0x20 + 0x05 = 0x25.
            Assert.Equal(0x25, calc.Parse(data, 2, 4));
        }

        [Fact]
        public void Default_double_comparer_takes_the_larger_magnitude_as_tolerance_below_one_and_above_127()
        {
            var comparer = new DoubleEqualityComparer();

            // The gap of 0.2 is within the larger magnitude of 0.5, so the two values count as
            // equal.
            Assert.True(comparer.Equals(0.3, 0.5));
            Assert.True(comparer.Equals(200, 300));
            // Magnitude 1 is outside both ranges named by the test, so the gap of 2 makes 1 and -1
            // unequal.
            Assert.False(comparer.Equals(1, -1));
        }
    }
}
