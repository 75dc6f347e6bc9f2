namespace Daltetia.Host.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;

    using Daltetia.Data;

    /// <summary>
    ///  Filter Double Values to Quantisized Values.
    /// </summary>
    internal sealed class DoubleFilterPolicy : IDoubleFilterPolicy
    {
        /// <summary>The minimum value</summary>
        private readonly double _minValue;

        /// <summary>The maximum value</summary>
        private readonly double _maxValue;

        /// <summary>The quantised sequence</summary>
        private readonly IReadOnlyList<IQuantisedDoubleValue> _quantisedSequence;

        /// <summary>Initializes a new instance of the <see cref="DoubleFilterPolicy"/> class.</summary>
        /// <param name="quantisedSequence">The quantised sequence.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        internal DoubleFilterPolicy(IReadOnlyList<IQuantisedDoubleValue> quantisedSequence, double minValue, double maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _quantisedSequence = quantisedSequence;
        }

        /// <summary>
        ///     Gets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        public double MinValue => _minValue;

        /// <summary>
        ///  Gets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        public double MaxValue => _maxValue;

        /// <summary>Parses the specified value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The corrected value.</returns>
        /// <exception cref="InvalidOperationException">Cannot Find Corrective Quantized Values.</exception>
        public double Parse(double value)
        {
            // Out-of-range inputs are clamped to the bounds without consulting the steps, so the
            // bounds themselves should be steps for the result to be quantised.
            if (value < _minValue)
            {
                return _minValue;
            }
            else if (value > _maxValue)
            {
                return _maxValue;
            }

            IQuantisedDoubleValue foundGreater = null;
            IQuantisedDoubleValue foundLesser = null;

            foreach (IQuantisedDoubleValue incomingValue in _quantisedSequence)
            {
                double option = incomingValue.Value;
                // Strict comparisons keep an exact match for the middle branch, which returns
                // immediately.
                if (option < value && (foundLesser == null || foundLesser.Value < option))
                {
                    // Try to Find Lesser if there is one
                    foundLesser = incomingValue;
                }
                else if (option == value)
                {
                    // Quick escape if we have a perfect match. :)
                    return option;
                }
                else if (option > value && (foundGreater == null || foundGreater.Value > option))
                {
                    // Try to Find Greater if there is one
                    foundGreater = incomingValue;
                }

                // Regardless of whether or not the value was
                // found -as-yet- break out early if we have found what we need
                if (foundGreater != null && foundLesser != null)
                {
                    break;
                }
            }

            bool foundGreaterBool = (foundGreater != null);
            bool foundLesserBool = (foundLesser != null);

            if (foundGreaterBool && foundLesserBool && (foundGreater != foundLesser))
            {
                // We found both a greater and a lesser, we want the closes value.
                var deltaGreater = (foundGreater.Value - value);
                var deltaLesser = (value - foundLesser.Value);

                // Ties go to the lesser step: steps 0.0 and 0.5 with input 0.25 return 0.0.
                return deltaGreater < deltaLesser ? foundGreater.Value : foundLesser.Value;
            }
            else if (foundGreaterBool)
            {
                // We found only greater.
                return foundGreater.Value;
            }
            else if (foundLesserBool)
            {
                // we found only lesser.
                return foundLesser.Value;
            }
            else
            {
                // Reached for an empty sequence; NaN skips both range checks and every comparison,
                // so it ends here too.
                throw new InvalidOperationException($"Cannot Find Corrective Quantized Values. [value = {value}]");
            }
        }
    }
}
