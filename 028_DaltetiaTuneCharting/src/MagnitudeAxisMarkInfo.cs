/*
 * Holds one magnitude-axis mark: its label text, Position, Size and HalfSize. Unlike the frequency
 * mark, it has no log position.
 */
using System.Diagnostics;
using System.Windows;

namespace Daltetia.Tune.Charting
{
    [DebuggerDisplay("{LabelText}  Position:{Position}  Size:{Size}  HalfSize:{HalfSize}  {nameof(MagnitudeAxisMarkInfo),nq}")]
    public sealed class MagnitudeAxisMarkInfo
    {
        public Size Size { get; internal set; }

        public Size HalfSize { get; internal set; }

        public string LabelText { get; internal set; }

        public double Position { get; internal set; }
    }
}
