/*
 * Places a dragged handle into a quadrant of a region. Call SetRegion first to store the region.
 * Resolve then tests the handle's four corners against it and packs the hits into a bit mask. It
 * compares that mask with the bits the handle already holds.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Tune.Charting
{
    internal sealed class Policy1QuandrantSelector : IParamsQuandrantSelector
    {
        private Rect _region;
        private bool p0;
        private bool p1;
        private bool p2;
        private bool p3;

        public void SetRegion(Rect region)
        {
            _region = region;
        }

        public void Resolve(UserControl handleElement, Point? dragStartPosition)
        {
            // With a known drag start, the top edge moves by how far the press Y lies below the
            // handle's middle; height 20 and press Y 15 gives +5.
            double startPositionDelta = dragStartPosition.HasValue
                ? dragStartPosition.Value.Y - handleElement.ActualHeight / 2
                : 0.0;
            var left = Canvas.GetLeft(handleElement);
            var top = Canvas.GetTop(handleElement);
            top += startPositionDelta;
            var bottom = top + handleElement.ActualHeight;
            var right = left + handleElement.ActualWidth;
            p3 = _region.Contains(left, top);
            p1 = _region.Contains(right, bottom);
            p2 = _region.Contains(left, bottom);
            p0 = _region.Contains(right, top);
            // Bits: 1 top-right, 2 bottom-right, 4 bottom-left, 8 top-left; only the left corners
            // inside gives 12.
            var bits = p0 ? 1 : 0;
            bits += p1 ? 2 : 0;
            bits += p2 ? 4 : 0;
            bits += p3 ? 8 : 0;

            var UC = (IDragHandleControl)handleElement;

            var shrObits = UC.CurrentQuadrantsBits & bits;

            // There is no overlap with the held bits. The checks run in order and the last match
            // wins, so a mask of 12 leaves TopLeft with bits 8.
            if (shrObits == 0)
            {
                if ((bits & 1) == 1)
                {
                    UC.Quadrant = ParamQuadrant.TopRight;
                    UC.CurrentQuadrantsBits = 1;
                }

                if ((bits & 2) == 2)
                {
                    UC.Quadrant = ParamQuadrant.BottomRight;
                    UC.CurrentQuadrantsBits = 2;
                }

                if ((bits & 4) == 4)
                {
                    UC.Quadrant = ParamQuadrant.BottomLeft;
                    UC.CurrentQuadrantsBits = 4;
                }

                if ((bits & 8) == 8)
                {
                    UC.Quadrant = ParamQuadrant.TopLeft;
                    UC.CurrentQuadrantsBits = 8;
                }
            }
            else
            {
                // shrObits is already a subset of the held bits, so this holds when every held
                // corner is still inside.
                if ((shrObits & UC.CurrentQuadrantsBits) == UC.CurrentQuadrantsBits)
                {
                    return;
                }

                if (shrObits == 1)
                {
                    UC.Quadrant = ParamQuadrant.TopLeft;
                }

                if (shrObits == 2)
                {
                    UC.Quadrant = ParamQuadrant.BottomRight;
                }

                if (shrObits == 4)
                {
                    UC.Quadrant = ParamQuadrant.BottomLeft;
                }

                if (shrObits == 8)
                {
                    UC.Quadrant = ParamQuadrant.TopRight;
                }

                // If more than one bit overlaps, none of the single-bit checks above matches and
                // Quadrant keeps its previous value.
                UC.CurrentQuadrantsBits = shrObits;
            }
        }
    }
}
