/*
 * Builds lookups that snap an arbitrary double onto a sorted, quantised sequence of steps. Create
 * casts each item to IQuantisedDoubleValue and records the first and last items as the minimum and
 * maximum. It then hands them to one of three providers chosen by policy: round up, round down, or
 * round to the nearest step. Each provider returns the end step for values outside the range
 * before searching the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Data.Providers
{
    [Export(typeof(IFindNearestQuantisedDoubleValueProviderFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FindNearestQuantisedDoubleValueProviderFactory : IFindNearestQuantisedDoubleValueProviderFactory
    {
        public IFindNearestQuantisedDoubleValueProvider Create(
            FindNearestQuantisedValuePolicy policy, IReadOnlyList<IQuantisedItem> sequence
        )
        {
            // A null sequence is rejected here. An empty one passes the ToList step and then fails
            // at First(), and items that are not IQuantisedDoubleValue fail on the cast inside
            // ToList.
            if (sequence == null)
            {
                throw new ArgumentNullException("sequence");
            }

            switch (policy)
            {
                case FindNearestQuantisedValuePolicy.EqualOrJustAbove:
                    // Only this provider stores the sequence as a read-only wrapper; the other two
                    // keep a List because they call IndexOf on it.
                    return new NearestAboveProvider
                    {
                        _quantisedSequence = sequence.Select(i => (IQuantisedDoubleValue)i).ToList().AsReadOnly(),
                        _minValue = (IQuantisedDoubleValue)sequence.First(),
                        _maxValue = (IQuantisedDoubleValue)sequence.Last(),
                    };
                case FindNearestQuantisedValuePolicy.EqualOrJustBelow:
                    return new NearestBelowProvider
                    {
                        _quantisedSequence = sequence.Select(i => (IQuantisedDoubleValue)i).ToList(),
                        _minValue = (IQuantisedDoubleValue)sequence.First(),
                        _maxValue = (IQuantisedDoubleValue)sequence.Last(),
                    };
                case FindNearestQuantisedValuePolicy.EqualOrClosest:
                    return new ClosestProvider
                    {
                        _quantisedSequence = sequence.Select(i => (IQuantisedDoubleValue)i).ToList(),
                        _minValue = (IQuantisedDoubleValue)sequence.First(),
                        _maxValue = (IQuantisedDoubleValue)sequence.Last(),
                    };
                default:
                    throw new ArgumentOutOfRangeException("policy");
            }
        }

        internal sealed class NearestAboveProvider : IFindNearestQuantisedDoubleValueProvider
        {
            internal IQuantisedDoubleValue _minValue;
            internal IQuantisedDoubleValue _maxValue;
            internal IReadOnlyList<IQuantisedDoubleValue> _quantisedSequence;

            public IQuantisedDoubleValue Parse(double value)
            {
                if (value < _minValue.Value)
                {
                    return _minValue;
                }

                if (value > _maxValue.Value)
                {
                    return _maxValue;
                }

                // Between the bounds, the first step at or above the value is returned: with steps
                // 0, 0.5 and 1.0, both 0.3 and 0.5 give 0.5. This relies on ascending order, since
                // the first and last items serve as min and max.
                return _quantisedSequence.First(i => i.Value >= value);
            }
        }

        /// <summary>
        /// Takes the step before the first step that is greater than the value. With
        /// steps 0, 0.5 and 1.0, the value 0.3 gives 0, and 0.5 gives 0.5 because an exact match
        /// yields that step.
        /// </summary>
        internal sealed class NearestBelowProvider : IFindNearestQuantisedDoubleValueProvider
        {
            internal IQuantisedDoubleValue _minValue;
            internal IQuantisedDoubleValue _maxValue;
            internal List<IQuantisedDoubleValue> _quantisedSequence;

            public IQuantisedDoubleValue Parse(double value)
            {
                if (value < _minValue.Value)
                {
                    return _minValue;
                }

                // Unlike the round-up provider, a value equal to the maximum returns here, so the
                // search below always finds a step strictly greater than the value.
                if (value >= _maxValue.Value)
                {
                    return _maxValue;
                }

                var next = _quantisedSequence.First(i => i.Value > value);
                var prevIndex = _quantisedSequence.IndexOf(next) - 1;

                // Not reached for a sorted sequence, since the minimum always precedes the next step.
                if (prevIndex < 0)
                {
                    return _minValue;
                }

                return _quantisedSequence[prevIndex];
            }
        }

        internal sealed class ClosestProvider : IFindNearestQuantisedDoubleValueProvider
        {
            internal IQuantisedDoubleValue _minValue;
            internal IQuantisedDoubleValue _maxValue;
            internal List<IQuantisedDoubleValue> _quantisedSequence;

            public IQuantisedDoubleValue Parse(double value)
            {
                // Values at or below the minimum or at or above the maximum return the end steps,
                // so the search below always has a step on each side of the value.
                if (value <= _minValue.Value)
                {
                    return _minValue;
                }

                if (value >= _maxValue.Value)
                {
                    return _maxValue;
                }

                // next is the first step at or above the value. When the value equals a step
                // exactly, that step is next at distance 0, and the test below keeps it.
                var next = _quantisedSequence.First(i => i.Value >= value);
                var nextIndex = _quantisedSequence.IndexOf(next);
                var prevIndex = nextIndex - 1;
                var prev = _quantisedSequence[prevIndex];

                // Ties go to the upper step: with steps 0 and 1.0, the value 0.5 is equally far
                // from both and returns 1.0, while 0.4 returns 0.
                if (Math.Abs(prev.Value - value) < Math.Abs(next.Value - value))
                {
                    return _quantisedSequence[prevIndex];
                }

                return _quantisedSequence[nextIndex];
            }
        }
    }
}
