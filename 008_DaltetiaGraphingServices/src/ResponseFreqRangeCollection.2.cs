/*
 * Holds a list of TwoPoleBiquadItem entries and answers nearest-frequency lookups over it. The
 * constructor takes the list as given, with no copy, and derives StartFrequency, EndFrequency and
 * Steps from its first item, last item and count. The lookups scan linearly and expect ascending
 * frequency order, which is how ResponseFreqRangeCollectionFactory builds the list.
 */
namespace Daltetia.Graphing.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    [DebuggerDisplay(@"Freq range {StartFrequency,nq}..{EndFrequency,nq}Hz  SampleRate:{SampleRate,nq}  Steps:{_steps,nq}")]
    public sealed class ResponseFreqRangeCollection : IEnumerable<TwoPoleBiquadItem>, ICloneable
    {
        private readonly List<TwoPoleBiquadItem> _items;
        private readonly double _twoPiFoversamplerate;
        private readonly double _sampleRate;
        private readonly int _endFrequency;
        private readonly int _startFrequency;
        private readonly int _steps;

        /// <summary>
        /// Builds a new item from each item's trig values, frequency and log frequency, and copies
        /// its Step, so the clone's items are separate objects; the constructor then recomputes
        /// start, end and count.
        /// </summary>
        public object Clone()
        {
            var items = _items.Select(i => new TwoPoleBiquadItem(i.CosW,
                                                                i.Cos2W,
                                                                i.SinW,
                                                                i.Sin2W,
                                                                i.Frequency,
                                                                i.LogFrequency)
                                                {
                                                    Step = i.Step
                                                }).ToList();
            return new ResponseFreqRangeCollection(items, 
                                                   _twoPiFoversamplerate,
                                                   _sampleRate);
        }

        public int StartFrequency => _startFrequency;

        public int EndFrequency => _endFrequency;

        public double SampleRate => _sampleRate;

        public int Steps => _steps;

        public double TwoPiFoverSamplerate => _twoPiFoversamplerate;

        public IEnumerator<TwoPoleBiquadItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// The list must not be empty, because First and Last throw InvalidOperationException on an
        /// empty list. The int casts truncate, so a last item at 19999.7 Hz gives an EndFrequency
        /// of 19999.
        /// </summary>
        internal ResponseFreqRangeCollection(List<TwoPoleBiquadItem> items, 
                                             double twoPiFoversamplerate,
                                             double sampleRate)
        {
            _items = items;
            _twoPiFoversamplerate = twoPiFoversamplerate;
            _startFrequency = (int)items.First().Frequency;
            _endFrequency = (int)items.Last().Frequency;
            _sampleRate = sampleRate;
            _steps = items.Count;
        }

        /// <summary>
        /// Items strictly below the frequency are reversed, so the closest comes first; items
        /// strictly above are already closest-first. An exact match is in neither list, and both
        /// lists are always built, possibly empty. For 100, 200, 400, 800, a frequency of 300 and
        /// one neighbour, the result is [200] and [400].
        /// </summary>
        public TwoPoleBiquadNeighbours FindNeigbours(double frequency,
                                                     int numOfNeighboursEitherSide)
        {
            var preceding = _items.Where(i => i.Frequency < frequency)
                                  .Reverse()
                                  .Take(numOfNeighboursEitherSide)
                                  .ToList();
            var consecutive = _items.Where(i => i.Frequency > frequency)
                                    .Take(numOfNeighboursEitherSide)
                                    .ToList();

            return new TwoPoleBiquadNeighbours
            {
                PrecedingItems = preceding,
                ConsecutiveItems = consecutive
            };
        }

        /// <summary>
        /// Returns the closest item strictly below the frequency, so for 100, 200, 400 and a
        /// frequency of 200 the result is 100.
        /// </summary>
        public TwoPoleBiquadItem FindOrDefault(double frequency)
        {
            var neighbourItems = FindNeigbours(frequency, 1);
            if(neighbourItems.PrecedingItems != null 
               && neighbourItems.PrecedingItems.Any())
                return neighbourItems.PrecedingItems.First();
            // When nothing lies below, ConsecutiveItems is a built list, so this yields the first,
            // lowest item.
            return null == neighbourItems.ConsecutiveItems 
                ? _items.ElementAt(_items.Count - 1) 
                : _items.ElementAt(0);
        }

        /// <summary>
        /// Returns the closest item strictly above the frequency, or the last item; for 100, 200,
        /// 400, frequencies of 400 and 900 both give 400.
        /// </summary>
        public TwoPoleBiquadItem FindAfterOrDefault(double frequency)
        {
            var neighbourItems = FindNeigbours(frequency, 1);
            return neighbourItems.ConsecutiveItems != null 
                   && neighbourItems.ConsecutiveItems.Any()
                       ? neighbourItems.ConsecutiveItems.First() 
                       : _items.ElementAt(_items.Count - 1);
        }
    }
}
