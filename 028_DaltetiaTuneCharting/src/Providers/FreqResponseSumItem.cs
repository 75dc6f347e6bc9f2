/*
 * Holds a frequency, its log-scale position and a summed response; only code in this assembly may
 * set Frequency.
 */
namespace Daltetia.Tune.Charting.Providers
{
    using System.Diagnostics;

    [DebuggerDisplay("F: {Frequency}Hz   Log(F): {LogFrequency,nq},   ∑r: {ResponseSum,nq}")]
    public sealed class FreqResponseSumItem
    {
        public double ResponseSum { get; set; }

        public double LogFrequency { get; set; }

        public double Frequency { get; internal set; }
    }
}
