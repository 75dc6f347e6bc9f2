/*
 * Stores one grid frequency with its log and the cosine and sine of w and 2w. ResponseCalculator
 * uses these to evaluate sections at that frequency without recomputing trig. All values are fixed
 * at construction; only Step can be changed, and only inside the assembly.
 */
using Daltetia.Graphing.Services.Resources;
using System;
using System.Diagnostics;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    [DebuggerDisplay("Step: {Step,nq} F: {Frequency,nq} Log(F)={LogFrequency,nq}")]
    public sealed class TwoPoleBiquadItem
    {
        public double Frequency { get; }

        public double LogFrequency { get; }

        public double Cos2W { get; }

        public double Sin2W { get; }

        public double SinW { get; }

        public double CosW { get; }

        public int Step { get; internal set; }

        internal TwoPoleBiquadItem(double cosW, double cos2W, double sinW, double sin2W, double frequency, double logFrequency)
        {
            // Negative frequencies throw; zero and positive frequencies are accepted.
            if (Math.Sign(frequency) == -1) throw new ArgumentOutOfRangeException("frequency", frequency, ExceptionMessages.NegativeFrequencyNotPermitted);
            
            CosW = cosW;
            SinW = sinW;
            Sin2W = sin2W;
            Cos2W = cos2W;
            Frequency = frequency;
            LogFrequency = logFrequency;
        }
    }
}
