namespace Daltetia.Host.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;
    using System.Linq;

    using Daltetia.Data;

    /// <summary>
    ///  Filter Double Values to Quantisized Values.
    /// </summary>
    [Export(typeof(ValueFilterPolicyFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ValueFilterPolicyFactoryProvider
    {
        /// <summary>Creates the specified quantised sequence.</summary>
        /// <param name="quantisedSequence">The quantised sequence.</param>
        /// <returns>The <see cref="IDoubleFilterPolicy"/> instance.</returns>
        public IDoubleFilterPolicy Create(IReadOnlyList<IQuantisedItem> quantisedSequence)
        {
            // Every item must implement IQuantisedDoubleValue or the cast throws; an empty
            // sequence makes First() throw.
            var quantisedValues = quantisedSequence.Select(i => (IQuantisedDoubleValue)i).ToList().AsReadOnly();
            // The bounds are the first and last items, so the sequence is expected in ascending
            // order; otherwise min can exceed max.
            double min = quantisedValues.First().Value;
            double max = quantisedValues.Last().Value;
            return new DoubleFilterPolicy(quantisedValues, min, max);
        }
    }
}
