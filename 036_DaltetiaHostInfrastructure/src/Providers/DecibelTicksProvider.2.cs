/*
 * Builds tick positions in steps of 3 between min and max, adding min and max themselves when they
 * are not multiples of 3.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(DecibelTicksProvider))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [Obsolete("Use QuantizedDecibelTicksProvider instead")]
    public sealed class DecibelTicksProvider
    {
        public DoubleCollection Create(int min, int max)
        {
            if(min >= max)
                throw new ArgumentOutOfRangeException("min must be less than max");

            var collection = new DoubleCollection();
            // Integer division truncates toward zero, so x and y are the multiples of 3 nearest
            // zero. For example, min -10 and max 10 give x -9 and y 9, and the ticks -10, -9, -6,
            // -3, 0, 3, 6, 9, 10.
            int x = 3 * (min / 3);
            int y = 3 * (max / 3);
            if (x != min)
            {
                collection.Add(min);
            }     
            for(int i = x; i < 0; i += 3)
            {
                collection.Add(i);
            }
            for (int i = 0; i <= y; i += 3)
            {
                collection.Add(i);
            }
            if (y != max)
            {
                collection.Add(max);
            }
            return collection;
        }
    }
}
