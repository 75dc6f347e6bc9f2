/*
 * Builds tick positions for a quantised decibel scale and returns, as a WPF DoubleCollection,
 * either each chosen item's index or its value.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(QuantizedDecibelTicksProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class QuantizedDecibelTicksProvider
    {
        public DoubleCollection Create(IEnumerable<IQuantisedDoubleValue> items, int quantisationFactor = 3, bool useValueInsteadOfIndex = false)
        {
            // An empty sequence throws here.
            var firstItem = items.First();
            var lastItem = items.Last();
            // Keeps the multiples of the factor that lie more than one factor away from both ends;
            // for example, values -10..10 with factor 3 keep -6, -3, 0, 3 and 6.
            var fitleredItems = items.Where(i => i.Value % quantisationFactor == 0 && i.Value - firstItem.Value > quantisationFactor && lastItem.Value - i.Value > quantisationFactor);
            var ticks = fitleredItems.Select(i => useValueInsteadOfIndex ? i.Value : i.Index).ToList();

            // An end that is not a multiple is added (in C#, -10 % 3 is -1), which gives -10 and
            // 10 in that example; an end that is a multiple is dropped by the filter.
            if (firstItem.Value % quantisationFactor != 0)
            {
                ticks.Insert(0, useValueInsteadOfIndex ? firstItem.Value : firstItem.Index);
            }
            if (lastItem.Value % quantisationFactor != 0)
            {
                ticks.Add(useValueInsteadOfIndex ? lastItem.Value : lastItem.Index);
            }

            return new DoubleCollection(ticks);
        }
    }
}
