/*
 * Builds the chart style for a named chart: a logarithmic frequency axis and a decibel magnitude
 * axis, each with major and minor tick marks whose labels are formatted and measured. One
 * caller-supplied TextBlock is reused for measuring: for each mark its Text is set, Measure is
 * called, and the resulting DesiredSize is copied into the mark. The axis-level sizes and sums
 * therefore depend on that TextBlock's font settings, and afterwards it still holds the last label
 * measured. Because it touches a WPF element, the code must run on the thread that owns the
 * TextBlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Tune.Charting.Providers
{
    public sealed class ChartStylingFeaturesFactory
    {
        public ChartStyleInfo Create(string name, 
                                     int minFrequency,
                                     int maxFrequency,
                                     int minMagnitude, 
                                     int maxMagnitude,
                                     TextBlock textBlock)
        {

            // This overload spaces the magnitude ticks with an interval of 3.
            return Create(name, minFrequency, maxFrequency, minMagnitude, maxMagnitude, 3, textBlock);
        }

        public ChartStyleInfo Create(string name, 
                                     int minFrequency,
                                     int maxFrequency,
                                     int minMagnitude, 
                                     int maxMagnitude, 
                                     int magnitudeInterval,
                                     TextBlock textBlock)
        {
            return new ChartStyleInfo(name)
                   {
                       FrequencyAxis = CreateFrequencyAxis(minFrequency, maxFrequency, textBlock),
                       MagnitudeAxis = CreateMagnitudeAxis(minMagnitude, maxMagnitude, magnitudeInterval, textBlock),
                   };
        }

        internal MagnitudeAxis CreateMagnitudeAxis(int minMagnitude, int maxMagnitude, int magnitudeInterval, TextBlock textBlock)
        {
            // Labels are the value followed by dB, so -6 becomes "-6dB", formatted with the
            // current culture.
            var func           = new Func<double, string>(f => $"{f}dB");
            var pointFactory   = new DefaultDecibelAxisTickPointsFactory();
            // The point factory decides which magnitudes are major and which are minor. Both lists
            // must be non-empty, because Max, Min and First below throw on an empty sequence.
            var tickPointPacks = pointFactory.Create(minMagnitude, maxMagnitude, magnitudeInterval);

            var majorMarks = CreateMagnitudeMarks(tickPointPacks.MajorPoints, textBlock, func)
                .AsReadOnly();

            var minorMarks = CreateMagnitudeMarks(tickPointPacks.MinorPoints, textBlock, func)
                .AsReadOnly();

            // The magnitude axis sums label heights, while the frequency axis below sums widths.
            var majorMarksheightSum = majorMarks.Sum(i => i.Size.Height);
            var minorMarksHeightSum = minorMarks.Sum(i => i.Size.Height);

            // Extremes are taken over both lists together, for example the larger of the tallest
            // major label and the tallest minor label. FirstMark and LastMark are the lowest and
            // highest major marks, because the marks come back sorted ascending.
            return new MagnitudeAxis
                   {
                       Min                 = minMagnitude,
                       Max                 = maxMagnitude,
                       MajorMarks          = majorMarks,
                       MinorMarks          = minorMarks,
                       MaxHeight           = System.Math.Max(majorMarks.Max(i => i.Size.Height), minorMarks.Max(i => i.Size.Height)),
                       MinHeight           = System.Math.Min(majorMarks.Min(i => i.Size.Height), minorMarks.Min(i => i.Size.Height)),
                       MaxWidth            = System.Math.Max(majorMarks.Max(i => i.Size.Width), minorMarks.Max(i => i.Size.Width)),
                       MinWidth            = System.Math.Min(majorMarks.Min(i => i.Size.Width), minorMarks.Min(i => i.Size.Width)),
                       MajorMarksHeightSum = majorMarksheightSum,
                       MinorMarksHeightSum = minorMarksHeightSum,
                       HeightSum           = majorMarksheightSum + minorMarksHeightSum,
                       FirstMark           = majorMarks.First(),
                       LastMark            = majorMarks.Last()
                   };
        }

        internal FrequencyAxis CreateFrequencyAxis(int minFrequency, int maxFrequency, TextBlock textBlock)
        {
            var pointFactory   = new DefaultFrequencyAxisPointsFactory();
            var tickPointPacks = pointFactory.Create(minFrequency, maxFrequency);
            // Values of 1000 and above are divided by 1000 and shown in kHz, so 1500 gives
            // "1.5kHz". Lower values are truncated to whole hertz, so 250.7 gives "250Hz".
            Func<double, string> func  = f => f >= 1000 ? $"{f / 1000}kHz" : $"{(int)f}Hz";
            var majorMarks = CreateFreqMarks(tickPointPacks.MajorPoints, textBlock, func).AsReadOnly();
            var minorMarks = CreateFreqMarks(tickPointPacks.MinorPoints, textBlock, func).AsReadOnly();

            var majorSum = majorMarks.Sum(i => i.Size.Width);
            var minorSum = minorMarks.Sum(i => i.Size.Width);

            // LogMin and LogMax are log10 of the bounds, so 20 and 20000 give about 1.301 and
            // 4.301. A bound of 0 gives negative infinity.
            return new FrequencyAxis
                   {
                       MajorMarks               = majorMarks,
                       MinorMarks               = minorMarks,
                       Min                      = minFrequency,
                       LogMin                   = System.Math.Log10(minFrequency),
                       Max                      = maxFrequency,
                       LogMax                   = System.Math.Log10(maxFrequency),
                       MajorMarksWidthSum       = majorSum,
                       MinorMarksWidthSum       = minorSum,
                       WidthSum                 = majorSum + minorSum,
                       MaxHeight                = System.Math.Max(majorMarks.Max(i => i.Size.Height), minorMarks.Max(i => i.Size.Height)),
                       MinHeight                = System.Math.Min(majorMarks.Min(i => i.Size.Height), minorMarks.Min(i => i.Size.Height)),
                       MaxWidth                 = System.Math.Max(majorMarks.Max(i => i.Size.Width), minorMarks.Max(i => i.Size.Width)),
                       MinWidth                 = System.Math.Min(majorMarks.Min(i => i.Size.Width), minorMarks.Min(i => i.Size.Width)),
                       FirstMark                = majorMarks.First(),
                       LastMark                 = majorMarks.Last()
                   };
        }

        internal List<MagnitudeAxisMarkInfo> CreateMagnitudeMarks(IEnumerable<double> points, TextBlock textBlock, Func<double, string> labelFormatter)
        {
            // Points are sorted ascending first, so mark order does not depend on the order the
            // factory returned them in.
            var magnitudeMarks = points.OrderBy(i => i).Select(f =>
                                                               {
                                                                   var labelText = labelFormatter(f);

                                                                   //Set guff on the label so we can measure the text block
                                                                   textBlock.Text = labelText;
                                                                   // Measuring with infinite available space gives the
                                                                   // label's natural, unwrapped size.
                                                                   textBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                                                                   // DesiredSize is read at once, before the next
                                                                   // element overwrites the TextBlock's text. HalfSize
                                                                   // is half of each dimension, so a 40 by 16 label
                                                                   // gives 20 by 8.
                                                                   return new MagnitudeAxisMarkInfo
                                                                          {
                                                                              LabelText = labelText,
                                                                              Position  = f,
                                                                              Size      = textBlock.DesiredSize,
                                                                              HalfSize  = new Size(textBlock.DesiredSize.Width / 2, textBlock.DesiredSize.Height / 2),
                                                                          };
                                                               });


            // ToList runs the deferred Select once, in order. Enumerating the query again would
            // re-measure and overwrite the TextBlock.
            return magnitudeMarks.ToList();
        }

        internal List<FrequencyAxisMarkInfo> CreateFreqMarks(IEnumerable<double> points, TextBlock textBlock, Func<double, string> labelFormatter)
        {
            var astDecMarks = points.OrderBy(i => i).Select(f =>
                                                            {
                                                                var labelText = labelFormatter(f);

                                                                //Set text on the label so we can measure the text block
                                                                textBlock.Text = labelText;
                                                                textBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                                                                // Built like the magnitude marks, plus LogPosition,
                                                                // the log10 of the frequency, so 100 gives 2.
                                                                return new FrequencyAxisMarkInfo
                                                                       {
                                                                           LabelText = labelText,
                                                                           Position  = f,
                                                                           Size      = textBlock.DesiredSize,
                                                                           HalfSize  = new Size(textBlock.DesiredSize.Width / 2, textBlock.DesiredSize.Height / 2),
                                                                           LogPosition = System.Math.Log10(f)
                                                                       };
                                                            });


            return astDecMarks.ToList();
        }
    }
}
