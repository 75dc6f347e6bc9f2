/*
 * Covers four charting pieces. The FIR tap parser is looked up by type name and composed alone in
 * a TypeCatalog. A summed curve is checked point by point and by its Altered count as curves join,
 * change and leave. The thumbnail chart's axis limits are checked, including their log10 values.
 * The two embedded curve-colour XML resources are deserialised and checked: list entries must
 * carry their positions as indexes, and every opacity key must resolve. All curves share one
 * four-point frequency range, so their points line up by index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Config;
using Daltetia.Tune.Charting.Providers;
using Daltetia.Xml;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Charting (028): FIR taps, the summed EQ curve, thumbnail axes and the shipped curve colours.</summary>
    public class ChartingTests
    {
        [Fact]
        public void Fir_taps_are_big_endian_floats_and_trailing_bytes_are_dropped()
        {
            // With throwOnError set to true, a missing type fails here rather than later with a
            // null.
            var type = typeof(IByteArrayToTapsProvider).Assembly.GetType("Daltetia.Tune.Charting.Providers.ByteArrayToTapsProvider", true);
            using var container = new CompositionContainer(new TypeCatalog(type));
            var taps = container.GetExportedValue<IByteArrayToTapsProvider>();

            var bytes = new List<byte>();
            foreach (var f in new[] { 1.5f, -0.25f })
                bytes.AddRange(Enumerable.Reverse(BitConverter.GetBytes(f)));
            // These three bytes fall short of a whole four-byte float, so the expected result
            // holds only the two taps above.
            bytes.AddRange(new byte[] { 0x3F, 0x80, 0x00 });

            Assert.Equal(new[] { 1.5, -0.25 }, taps.Parse(bytes.ToArray()));
            // Three bytes make no complete tap, so the result is empty rather than an error.
            Assert.Empty(taps.Parse(new byte[3]));
        }

        /// <summary>
        /// Four points from 20 Hz to 20000 Hz, shared by every test curve so the sum can add them
        /// by index.
        /// </summary>
        static readonly ResponseFreqRangeCollection Points = new ResponseFreqRangeCollectionFactory().Create(4, 20, 20000);

        static FrequencyResponseCollection Curve(params double[] responses)
        {
            var curve = new FrequencyResponseCollection("c", Points);
            curve.Initialize(responses);
            return curve;
        }

        [Fact]
        public void Summed_curve_adds_point_by_point_follows_its_curves_and_is_altered_only_when_the_set_or_a_curve_changes()
        {
            // The first sum is 1+0.5=1.5, 2-1=1, 3+0=3 and 4+10=14.
            var a = Curve(1, 2, 3, 4);
            var b = Curve(0.5, -1, 0, 10);
            using var sum = new SummedFrequencyResponseCollection("sum", new EventAggregator());
            var altered = 0;
            sum.Altered += (s, e) => altered++;
            double[] Sum() => sum.GetList().Select(i => i.ResponseSum).ToArray();

            // Null or empty arrays throw for both Subscribe and Unsubscribe before any state
            // changes.
            Assert.Throws<InvalidOperationException>(() => sum.Subscribe(null));
            Assert.Throws<InvalidOperationException>(() => sum.Subscribe(new FrequencyResponseCollection[0]));
            Assert.Throws<InvalidOperationException>(() => sum.Unsubscribe(null));
            Assert.Throws<InvalidOperationException>(() => sum.Unsubscribe(new FrequencyResponseCollection[0]));

            sum.Subscribe(new[] { a, b });
            Assert.Equal(new[] { 1.5, 1, 3, 14 }, Sum());
            Assert.Equal(Points.Select(p => p.Frequency), sum.GetList().Select(i => i.Frequency));
            // Subscribing a again leaves altered at 1, so a curve already in the set neither joins
            // twice nor raises Altered.
            sum.Subscribe(new[] { a });
            Assert.Equal(1, altered);

            // Reinitialising a curve updates the sum through its change notification: 2+0.5=2.5,
            // 2-1=1, 2+0=2 and 2+10=12, with one more Altered.
            a.Initialize(new double[] { 2, 2, 2, 2 });
            Assert.Equal(new[] { 2.5, 1, 2, 12 }, Sum());
            Assert.Equal(2, altered);

            sum.Unsubscribe(new[] { b });
            // The second Unsubscribe of b raises no Altered, and b's later change no longer
            // reaches the sum, which stays at a's 2s.
            sum.Unsubscribe(new[] { b });
            b.Initialize(new double[] { 9, 9, 9, 9 });
            Assert.Equal(new double[] { 2, 2, 2, 2 }, Sum());
            Assert.Equal(3, altered);

            // Removing the last curve leaves a flat zero sum rather than the last values.
            sum.Unsubscribe(new[] { a });
            Assert.Equal(new double[] { 0, 0, 0, 0 }, Sum());
            Assert.Equal(4, altered);
        }

        [Fact]
        public void Summed_curve_is_flat_once_every_curve_is_unsubscribed_after_one_of_them_changed()
        {
            var a = Curve(1, 2, 3, 4);
            var b = Curve(0.5, -1, 0, 10);
            using var sum = new SummedFrequencyResponseCollection("sum", new EventAggregator());

            sum.Subscribe(new[] { a, b });
            a.Initialize(new double[] { 2, 2, 2, 2 });
            // Removing both curves at once, after one of them changed, must still leave no part of
            // the old values in the sum.
            sum.Unsubscribe(new[] { a, b });

            Assert.Equal(new double[] { 0, 0, 0, 0 }, sum.GetList().Select(i => i.ResponseSum));
        }

        [Fact]
        public void Thumbnail_frequency_axis_takes_log_min_from_the_lowest_and_log_max_from_the_highest_frequency()
        {
            // The arguments are the frequency minimum and maximum, then the magnitude minimum and
            // maximum. The log limits should be log10(20)≈1.30103 and log10(20000)≈4.30103,
            // compared to 9 decimals.
            var style = new ThumbnailChartStylingFeaturesFactory().Create("thumb", 20, 20000, -40, 15);

            Assert.Equal(System.Math.Log10(20), style.FrequencyAxis.LogMin, 9);
            Assert.Equal(System.Math.Log10(20000), style.FrequencyAxis.LogMax, 9);
            Assert.Equal((20, 20000, -40, 15), (style.FrequencyAxis.Min, style.FrequencyAxis.Max, style.MagnitudeAxis.Min, style.MagnitudeAxis.Max));
        }

        static T Colours<T>(string name)
        {
            // The resource name is the namespace prefix plus the file name. Assert.NotNull catches
            // a wrong name before deserialising.
            using var stream = typeof(IByteArrayToTapsProvider).Assembly.GetManifestResourceStream("Daltetia.Tune.Charting.Resources." + name);
            Assert.NotNull(stream);
            return XmlFile.Deserialize<T>(stream);
        }

        /// <summary>The brush factories pick list entries by position and resolve each entry's opacity keys with First.</summary>
        static void AssertResolvable(IEnumerable<CurveColorConfig> colours, List<CurveStrokeOpacityConfiguration> strokes, List<GrabHandleOpacityConfiguration> grabs, List<OpacityConfig> fills)
        {
            // Each entry's four keys must exist in their lists, so a missing key fails here
            // instead of when brushes are built.
            Assert.All(colours, c =>
            {
                Assert.NotNull(c);
                Assert.Contains(strokes, s => s.Key == c.CurveStrokeOpacity);
                Assert.Contains(grabs, g => g.Key == c.GrabHandleOpacity);
                Assert.Contains(fills, f => f.Key == c.InputFocusOpacityFill);
                Assert.Contains(fills, f => f.Key == c.RestingOpacityFill);
            });
        }

        static void AssertIndexedByPosition(List<CurveColorConfig> list) =>
            Assert.Equal(Enumerable.Range(0, list.Count), list.Select(c => c.Index));

        [Fact]
        public void Shipped_curve_colours_deserialize_with_every_entry_in_place_and_every_opacity_key_resolvable()
        {
            var input = Colours<InputCurveColors>("input.curve.colors.xml");
            Assert.NotEmpty(input.Bells);
            Assert.NotEmpty(input.LowShelfs);
            AssertIndexedByPosition(input.Bells);
            AssertIndexedByPosition(input.LowShelfs);
            // The single entries are appended to the lists so that a missing element in the XML
            // fails the non-null check.
            AssertResolvable(input.Bells.Concat(input.LowShelfs).Concat(new[] { input.HighShelf, input.HighPass, input.SigmaLine, input.GroupSigmaLine }),
                input.CurveStrokesOpacity, input.GrabHandlesOpacity, input.OpacityConfigs);

            var output = Colours<OutputCurveColors>("output.curve.colors.xml");
            Assert.NotEmpty(output.Bells);
            Assert.NotEmpty(output.XOvers);
            AssertIndexedByPosition(output.Bells);
            AssertIndexedByPosition(output.XOvers);
            // The output file has its own lists and single entries, and gets the same index and
            // key checks.
            AssertResolvable(output.Bells.Concat(output.XOvers).Concat(new[] { output.LowShelf, output.HighShelf, output.Fir, output.SigmaLine, output.InputSigmaLine }),
                output.CurveStrokesOpacity, output.GrabHandlesOpacity, output.OpacityConfigs);
        }
    }
}
