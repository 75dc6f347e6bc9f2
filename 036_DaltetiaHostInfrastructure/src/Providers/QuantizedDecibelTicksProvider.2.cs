/*
 * Turns a sequence of quantised values into tick positions, keeping interior entries that fall on
 * multiples of the quantisation factor. Entries lying within the factor of either end are dropped.
 * An endpoint is added only when it is off that grid. Each tick is either the entry's Index or its
 * Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(QuantizedDecibelTicksProvider))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public sealed class QuantizedDecibelTicksProvider
    {
        /// <summary>
        /// Create a decibel scale from quantised values
        /// </summary>
        /// <param name="items">Quantised values to use for decibel range input</param>
        /// <returns>Quantized decibel scale</returns>
        public DoubleCollection Create(IEnumerable<IQuantisedDoubleValue> items, int quantisationFactor=3, bool useValueInsteadOfIndex = false)
        {          
            // First and Last throw InvalidOperationException on an empty sequence. The query below
            // enumerates items again, so a lazy source is read more than once.
            var first = items.First();
            var last = items.Last();
            // Example with values -10 to 10 in steps of 1 and a factor of 3. The multiples -9 and
            // 9 lie only 1 from an end and are dropped, leaving -6, -3, 0, 3, 6.
            var qitems = from i in items
                         where i.Value % quantisationFactor == 0
                         && i.Value - first.Value > quantisationFactor
                         && last.Value - i.Value > quantisationFactor
                         select i;

            var values = qitems.Select(i => useValueInsteadOfIndex ? i.Value : i.Index).ToList();
            // In the same example, -10 and 10 are not multiples of 3, so they are added at the
            // ends, giving -10, -6, -3, 0, 3, 6, 10.
            if (first.Value % quantisationFactor != 0)
            {
                values.Insert(0, (useValueInsteadOfIndex ? first.Value : first.Index));
            }
            if (last.Value % quantisationFactor != 0)
            {
                values.Add(useValueInsteadOfIndex ? last.Value : last.Index);
            }

            var collection = new DoubleCollection(values);
            return collection;
        }
    }
}
