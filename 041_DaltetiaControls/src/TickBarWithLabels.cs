/*
 * Draws a slider tick bar with optional numeric labels beside the ticks. TicksCore picks the tick
 * values and GenerateLabels turns each one into a formatted label and a vertical offset, using the
 * parent slider's font and the track thumb's height. MeasureOverride and OnRender both call
 * GenerateLabels: the first widens the bar by the widest label, the second places labels and tick
 * lines.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Daltetia.Controls
{
    public class TickBarWithLabels : TickBar
    {
        /// <summary>
        /// Tick lines are 3 units long with a 1 unit gap; their sum of 4 shifts labels right of the
        /// ticks when Placement is Right.
        /// </summary>
        private const int _tickWidth = 3;
        private const int _gapWidth = 1;
        private const int _tickAndGapWidth = _tickWidth + _gapWidth;

        public bool ShowLabels { get; set; }
        public bool HideMinAndMax { get; set; }
        public bool HideOddLabels { get; set; }

        static TickBarWithLabels()
        {
            // Gives every instance a silver Fill by default; Fill colors both labels and tick
            // lines.
            FillProperty.OverrideMetadata(typeof(TickBarWithLabels),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Silver)));
        }

        /// <summary>
        /// Uses Ticks if it has any; otherwise builds (int)((Maximum - Minimum) / TickFrequency)
        /// values from Minimum and snaps each down to a multiple of TickFrequency, e.g. Minimum 1,
        /// Maximum 10, frequency 3 gives 1, 4, 7, snapped to 0, 3, 6. That truncated count leaves
        /// out Maximum, which is added back with Minimum unless HideMinAndMax is set; the result is
        /// sorted descending without duplicates.
        /// </summary>
        private IEnumerable<double> TicksCore()
        {
            var ticks = Ticks.Any() ? Ticks.Cast<double>() :
                Enumerable.Range(0, (int)((Maximum - Minimum) / TickFrequency))
                            .Select(x => Minimum + x * TickFrequency)
                            .Select(x => x - (x % TickFrequency));

            var list = ticks.ToList();

            if (!HideMinAndMax)
            {
                list.AddRange([Maximum, Minimum]);
            }

            return list.OrderByDescending(x => x).Distinct();
        }

        private double AdjustTopForReversal(double top, double height)
        {
            return IsDirectionReversed ? height - top : top;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var returnValue = base.MeasureOverride(availableSize);
            // Always reserves room for the tick line, and with labels also the widest label plus
            // the 1 unit gap.
            var adjustment = (double)_tickWidth;

            if (ShowLabels)
            {
                var labels = GenerateLabels();
                if (labels.Any())
                {
                    var maxWidth = labels.Max(d => d.Item2.Width);
                    adjustment += maxWidth + 1;
                }
            }

            returnValue.Width += adjustment;
            return returnValue;
        }

        private List<Tuple<Double, FormattedText>> GenerateLabels()
        {
            double fontSize = 9;
            string fontFamily = "System";

            var parentSlider = this.TryFindParent<Slider>();
            if (parentSlider is not null)
            {
                fontSize = parentSlider.FontSize;
                fontFamily = parentSlider.FontFamily.Source;
            }

            var tface = new Typeface(fontFamily);
            var culture = System.Globalization.CultureInfo.GetCultureInfo("en-us");
            var thumbHeight = ThumbHeight();
            // Only the travel of the thumb centre maps to values: height 110, a 10 high thumb and
            // range 0 to 10 give 10 units per value.
            var trackableHeight = this.ActualHeight - thumbHeight;
            var halfThumbHeight = thumbHeight / 2;
            var trackableHeightPerValue = trackableHeight / (Maximum - Minimum);
            var returnValue = new List<Tuple<double, FormattedText>>();

            var sampleText = new FormattedText("0", culture, FlowDirection.LeftToRight, tface, fontSize, Fill);
            double textHeight = sampleText.Height;
            double halfTextHeight = textHeight / 2 + 1;

            foreach (var tick in TicksCore())
            {
                double reversedValue = Maximum - tick;
                double top = trackableHeightPerValue * reversedValue;
                double adjustedTop = AdjustTopForReversal(top, trackableHeight);
                // In that example tick 7 lies 30 below the top; with 12 high text (half plus 1 is
                // 7) the label top is 30 - 7 + 5 = 28, centring it on the thumb centre.
                double lineTopOffset = adjustedTop - halfTextHeight + halfThumbHeight;
                string lineText = tick.ToString();

                var text = new FormattedText(lineText, culture, FlowDirection.LeftToRight, tface, fontSize, Fill);
                returnValue.Add(Tuple.Create(lineTopOffset, text));
            }

            return returnValue;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var items = GenerateLabels();

            if (items.Any())
            {
                // max is the largest offset, the label lowest on screen; it is always drawn and
                // the other labels are checked against it for overlap.
                double width = items.Max(d => d.Item2.Width);
                int cnt = 0;
                var max = items.Max(d => d.Item1);

                foreach (var ticks in items)
                {
                    var tickTopOffset = ticks.Item1;
                    var label = ticks.Item2;
                    // isOdd holds at counts 0, 2, 4 in descending tick order.
                    bool isOdd = cnt % 2 == 0;
                    bool isMinOrMax = max == tickTopOffset;

                    // Other labels are skipped when HideOddLabels hides them or when they would
                    // sit within one label height of the lowest label.
                    if (ShowLabels && (isMinOrMax || ((!(HideOddLabels) || isOdd) && (max - tickTopOffset) > (label.Height))))
                    {
                        double labelLeftOffset = width - label.Width;
                        if (Placement == TickBarPlacement.Right)
                        {
                            labelLeftOffset += _tickWidth + _gapWidth;
                        }

                        dc.DrawText(label, new Point(labelLeftOffset, tickTopOffset));
                    }

                    double positionlineTop = tickTopOffset + (label.Height / 2);
                    if ((positionlineTop) < (max) || isMinOrMax)
                    {
                        // With labels on the left, ticks start after the labels and gap; items
                        // where isOdd holds shift one unit right and, with HideOddLabels, are one
                        // unit shorter.
                        double left = Placement == TickBarPlacement.Left && ShowLabels ? width + 1 + (isOdd ? _gapWidth : 0) : 0;
                        int tickWidth = _tickWidth;
                        if (isOdd && HideOddLabels) tickWidth -= _gapWidth;

                        dc.DrawLine(new Pen(Fill, 1d), new Point(left, positionlineTop), new Point(left + tickWidth, positionlineTop));
                    }
                    cnt++;
                }
            }
        }

        private double ThumbHeight()
        {
            // Uses the tallest thumb among the parent's Track children; with no track the offsets
            // span the full height.
            var tracks = this.Parent.FindChildren<Track>(false);
            if (tracks.Any())
            {
                return tracks.Max(x => x.Thumb.ActualHeight);
            }
            else return 0;
        }
    }
}
