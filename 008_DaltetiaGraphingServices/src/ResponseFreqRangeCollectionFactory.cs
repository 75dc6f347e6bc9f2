/*
 * Builds ResponseFreqRangeCollection grids of geometrically spaced frequencies, each turned into a
 * TwoPoleBiquadItem by a TwoPoleBiquadItemFactory for the sample rate. The single-range Create
 * validates its input, steps up from the start by a constant ratio, appends the exact end
 * frequency, then sorts the items and numbers them by Step. The multi-point Create builds one grid
 * up to the highest end point, merges all end points into it and returns one collection per end
 * point, holding every item up to and including that point. The parameterless constructor uses
 * 96000.
 */
namespace Daltetia.Graphing.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Resources;
    using Math = System.Math;

    public sealed class ResponseFreqRangeCollectionFactory
    {
        private readonly double _sampleRate;

        /// <summary>
        /// The rate is not checked here; the three-argument Create passes it on, and a value of
        /// zero or less is rejected there.
        /// </summary>
        public ResponseFreqRangeCollectionFactory(double sampleRate)
        {
            _sampleRate = sampleRate;
        }

        public ResponseFreqRangeCollectionFactory()
            : this(96000)
        {
        }

        public ResponseFreqRangeCollection Create(int stepCount,
                                                  int startFrequency,
                                                  int endFrequency)
        {
            return Create(stepCount,
                          _sampleRate,
                          startFrequency,
                          endFrequency);
        }

        public ResponseFreqRangeCollection Create(int stepCount, 
                                                  double sampleRate, 
                                                  int startFrequency, 
                                                  int endFrequency)
        {
            // The checks run in order, so a negative start gets the negative-frequency message
            // before the zero check; an end of zero passes its sign check but fails start < end.
            if(stepCount < 4)
                throw new ArgumentOutOfRangeException(nameof(stepCount), 
                                                      stepCount,
                                                      string.Format(ExceptionMessages.GreaterThanValue, "4"));
            if(sampleRate <= 0)
                throw new ArgumentOutOfRangeException(nameof(sampleRate), 
                                                      sampleRate,
                                                      string.Format(ExceptionMessages.GreaterThanValue, "0"));
            if(Math.Sign(startFrequency) == -1)
                throw new ArgumentOutOfRangeException(nameof(startFrequency), 
                                                      startFrequency,
                                                      ExceptionMessages.NegativeFrequencyNotPermitted);
            if(Math.Sign(endFrequency) == -1)
                throw new ArgumentOutOfRangeException(nameof(endFrequency), 
                                                      endFrequency,
                                                      ExceptionMessages.NegativeFrequencyNotPermitted);
            if(startFrequency == 0)
                throw new ArgumentOutOfRangeException(nameof(startFrequency), 
                                                      startFrequency,
                                                      string.Format(ExceptionMessages.GreaterThanValue, "0"));
            if(!(startFrequency < endFrequency))
                throw new ArgumentOutOfRangeException(nameof(startFrequency), 
                                                      startFrequency,
                                                      ExceptionMessages.StartFreqMustBeLessThanEndFreq);

            // Because an extra item gets inserted at the start
            --stepCount;

            // The multiple to apply to get successive frequency steps
            var multiple = Math.Pow((double)endFrequency / startFrequency, 1.0 / stepCount);
            
            // The frequency to start ith
            double freq = startFrequency;

            var items = new List<TwoPoleBiquadItem>();
            var twoPiFOverSampleRateFactory = new TwoPoleBiquadItemFactory(sampleRate);
            // The loop points and the appended end together give the requested count. For 4 steps,
            // 100 and 800, the ratio is 8^(1/3) = 2, the loop adds 100, 200 and 400, and 800 is
            // appended.
            for(int i = 0; i < stepCount; i++)
            {
                items.Add(twoPiFOverSampleRateFactory.Create(freq));
                // The product left after the final pass is never added, so the last item is
                // exactly endFrequency rather than an accumulated product.
                freq = freq * multiple;
            }
            items.Add(twoPiFOverSampleRateFactory.Create(endFrequency));
            // Items are sorted before numbering, so Step matches list position from 0 to count -
            // 1.
            items = items.OrderBy(i => i.LogFrequency).ToList();
            int stepId = 0;
            items.ForEach(i => i.Step = stepId++);
            return new ResponseFreqRangeCollection(items, 
                                                   twoPiFOverSampleRateFactory.NormalizeFrequency, 
                                                   sampleRate);
        }

        public IEnumerable<ResponseFreqRangeCollection> Create(int stepCount,
                                                               double sampleRate,
                                                               int startFrequency,
                                                               IEnumerable<int> endFrequencyPoints)
        {
            if(stepCount < 4)
                throw new ArgumentOutOfRangeException(nameof(stepCount), 
                                                      stepCount,
                                                      string.Format(ExceptionMessages.GreaterThanValue, "4"));
            if(sampleRate <= 0)
                throw new ArgumentOutOfRangeException(nameof(sampleRate), 
                                                      sampleRate,
                                                      string.Format(ExceptionMessages.GreaterThanValue, "0"));
            if(Math.Sign(startFrequency) == -1)
                throw new ArgumentOutOfRangeException(nameof(startFrequency), 
                                                      startFrequency,
                                                      ExceptionMessages.NegativeFrequencyNotPermitted);
            if(startFrequency == 0)
                throw new ArgumentOutOfRangeException(nameof(startFrequency), 
                                                      startFrequency,
                                                      string.Format(ExceptionMessages.GreaterThanValue, "0"));
            // The points are sorted so that the last one is the highest, which sets the ratio. A
            // null collection throws from OrderBy; an empty one passes every check but then fails
            // at Last with InvalidOperationException.
            var pointsToProcess = endFrequencyPoints.OrderBy(i => i).ToList();
            if(pointsToProcess.GroupBy(i => i).Any(j => j.Count() >= 2))
                throw new ArgumentException(ExceptionMessages.DuplicateFrequencyPointsNotAllowed, 
                                            nameof(endFrequencyPoints));
            // For ints, j <= -1 means negative. This check runs before the start check, so
            // negatives get their own message, reported with -1 as the value.
            if(pointsToProcess.Any(j => j <= -1))
                throw new ArgumentOutOfRangeException(nameof(endFrequencyPoints), 
                                                      -1,
                                                      ExceptionMessages.NegativeFrequenciesNotPermittedInCollection);
            if(pointsToProcess.Any(j => j <= startFrequency))
                throw new ArgumentOutOfRangeException(nameof(endFrequencyPoints), 
                                                      startFrequency,
                                                      ExceptionMessages.CollectionMustContainFreqsGreaterThanStartFreq);

            // Because ah extra item gets inserted at the start.
            stepCount -= pointsToProcess.Count;

            // The multiple to apply to get successive frequency steps
            var multiple = Math.Pow((double)pointsToProcess.Last() / startFrequency, 1.0 / stepCount);
            
            //The frequency to start ith
            double freq = startFrequency;

            var items = new List<TwoPoleBiquadItem>();
            var biquadFactory = new TwoPoleBiquadItemFactory(sampleRate);
            // stepCount now leaves room for the end points added below, so the total stays at the
            // requested count. When the points number stepCount or more, the loop adds nothing and
            // the items are only the end points.
            for(int step = 0; step < stepCount; step++)
            {
                items.Add(biquadFactory.Create(freq));
                freq = freq * multiple;
            }

            var slicePoints = new List<TwoPoleBiquadItem>();
            // Each end point goes into slicePoints in ascending order and also into items; the
            // insert position does not matter because items is sorted next.
            pointsToProcess.ForEach(i =>
                                    {
                                        var biquadItem = biquadFactory.Create(i);
                                        slicePoints.Add(biquadItem);
                                        items.Insert(0, biquadItem);
                                    });
            // This overload sorts by Frequency. For 6 steps, a start of 100 and points 400 and
            // 800, the ratio is 8^(1/4) ≈ 1.682 and the merged steps 0 to 5 are 100, 168.2, 282.8,
            // 400, 475.7 and 800.
            items = items.OrderBy(i => i.Frequency).ToList();

            int stepId = 0;
            items.ForEach(i => i.Step = stepId++);

            var result = new List<ResponseFreqRangeCollection>();
            slicePoints.ForEach(sp =>
                                {
                                    // Keeps the items numbered up to the slice point's Step; in
                                    // the example, the 400 slice holds steps 0 to 3 and the 800
                                    // slice holds all six.
                                    var itemsToAdd = items.Where(i => i.Step <= sp.Step).ToList();
                                    result.Add(new ResponseFreqRangeCollection(itemsToAdd, 
                                                                               biquadFactory.NormalizeFrequency, 
                                                                               sampleRate));
                                });

            return result;
        }
    }
}
