/*
 * Pairs one frequency point's trig data with its response in dB. The frequency and its base-10 log
 * are copied from the TwoPoleBiquadItem at construction, and only this assembly can set Response.
 */
using System.Diagnostics;

namespace Daltetia.Graphing.Services
{
    [DebuggerDisplay("F={Frequency,nq},  Log(F)={LogFrequency,nq},  R={Response,nq}")]
    public sealed class FrequencyResponseItem
    {
        public double Response { get; internal set; }

        readonly double _logfrequency;
        readonly double _frequency;
        readonly TwoPoleBiquadItem _pole;

        public double Frequency
        {
            get { return _frequency; }
        }

        public double LogFrequency
        {
            get { return _logfrequency; }
        }

        internal TwoPoleBiquadItem TwoPoleBiquad
        {
            get { return _pole; }
        }

        internal FrequencyResponseItem(TwoPoleBiquadItem pole)
        {
            _pole = pole;
            _frequency = pole.Frequency;
            _logfrequency = pole.LogFrequency;
        }
    }
}
