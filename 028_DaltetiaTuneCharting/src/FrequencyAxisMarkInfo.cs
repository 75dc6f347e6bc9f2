/*
 * Holds one frequency-axis mark: its label text, Position and LogPosition, and a Size with a
 * separate HalfSize, all set only inside this assembly.
 */
using System.Diagnostics;
using System.Windows;

namespace Daltetia.Tune.Charting
{
    [DebuggerDisplay("{LabelText}   Position:{Position}   log(Position):{LogPosition}  Size:{Size}  HalfSize:{HalfSize}  ")]
    public sealed class FrequencyAxisMarkInfo
    {
        public Size Size { get; internal set; }

        public string LabelText { get; internal set; }

        public double Position { get; internal set; }

        public Size HalfSize { get; internal set; }

        public double LogPosition { get; internal set; }
    }
}
