/*
 * Creates TwoPoleBiquadItems for one sample rate, turning Hz into radians per sample with 2 pi /
 * sampleRate.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    [DebuggerDisplay("F: {NormalizeFrequency,nq}")]
    internal sealed class TwoPoleBiquadItemFactory
    {
        public double NormalizeFrequency { get; }

        public TwoPoleBiquadItem Create(double freq)
        {
            var w = NormalizeFrequency * freq;

            // At 12000 Hz and 48000 Hz, w is pi/2, so sin is 1, cos is 0, sin 2w is 0 and cos 2w
            // is -1. From pi upward the sine is negated.
            var sinw = (w < Math.PI) ? Math.Sin(w) : -Math.Sin(w);
            var cosw = Math.Cos(w);
            var sinw2 = 2*sinw*cosw;
            var cosw2 = cosw*cosw - sinw*sinw;

            return new TwoPoleBiquadItem(cosw, cosw2, sinw, sinw2, freq, Math.Log10(freq));
        }

        public TwoPoleBiquadItemFactory(double sampleRate)
        {
            NormalizeFrequency = 2*Math.PI/sampleRate;
        }
    }
}
