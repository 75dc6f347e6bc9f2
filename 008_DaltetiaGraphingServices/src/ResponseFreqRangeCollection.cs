/*
 * Builds the frequency grid the graphs use: Steps points spaced evenly on a log scale from
 * StartFrequency to EndFrequency, plus one extra point at half the sample rate. Each point carries
 * trig precomputed for the sample rate. Count is therefore Steps + 1, while Steps reports only the
 * log-spaced points.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    [DebuggerDisplay("S={Steps,nq}  F=[{StartFrequency,nq}, {EndFrequency,nq}]")]
    public class ResponseFreqRangeCollection : ReadOnlyCollection<TwoPoleBiquadItem>
    {
        private readonly double _endFrequency;
        private readonly double _startFrequency;
        private readonly int _stepSize;
        private readonly double _sampleRate;

        public double StartFrequency
        {
            get { return _startFrequency; }
        }

        public double EndFrequency
        {
            get { return _endFrequency; }
        }

        public int Steps
        {
            get { return _stepSize; }
        }

        public double SampleRate
        {
            get { return _sampleRate; }
        }

        public ResponseFreqRangeCollection(double startFrequency, double endFrequency, int stepSize, double sampleRate) 
            : base(CreateList(startFrequency, endFrequency, stepSize, sampleRate))
        {
            _startFrequency = startFrequency;
            _endFrequency = endFrequency;
            _stepSize = stepSize;
            _sampleRate = sampleRate;
        }

        private static IList<TwoPoleBiquadItem> CreateList(double start, double end, int step, double sampleRate)
        {
            var result = new List<TwoPoleBiquadItem>(CreateListWithLog(start, end, step, sampleRate));

            // The extra point stores 0 for every cosine and sine, so ResponseCalculator reads it
            // as a bare a0 instead of evaluating at its frequency.
            result.Add(new TwoPoleBiquadItem(0, 0, 0, 0, sampleRate/2, Math.Log10(sampleRate/2)));

            return result; 
        }

        private static IEnumerable<TwoPoleBiquadItem> CreateListWithLog(double start, double end, int step, double sampleRate)
        {
            var log = Math.Log10(start);
            // The points are equal steps in log10: 20 to 20000 Hz with 4 steps gives (4.301 -
            // 1.301) / 3 = 1, so the points are 20, 200, 2000 and 20000 Hz.
            var logStepSize = (Math.Log10(end) - log) / (step - 1);

            return Enumerable.Repeat(0, step)
                             .Select((val,idx) => start * Math.Pow(10, logStepSize * idx))
                             .Select(f => new TwoPoleBiquadItemFactory(sampleRate).Create(f));
        }
    }
}
