/*
 * Builds tick positions for a min to max range: the multiples of 3 stepped out from zero toward
 * each end, plus min and max themselves when they are not multiples of 3.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(DecibelTicksProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Obsolete("Use QuantizedDecibelTicksProvider instead")]
    public sealed class DecibelTicksProvider
    {
        public DoubleCollection Create(int min, int max)
        {
            if (!(min < max))
                throw new ArgumentOutOfRangeException("min must be less than max");

            var retVal = new DoubleCollection();

            // multiple of 3 nearest to min, toward zero
            var floor = 3 * (min / 3);
            // multiple of 3 nearest to max, toward zero
            var ceiling = 3 * (max / 3);

            // For min -10 and max 7, floor is -9 and ceiling is 6, giving -10, -9, -6, -3, 0, 3,
            // 6, 7. Integer division truncates toward zero, so a negative floor never lies below
            // min.
            if (floor != min)
                retVal.Add(min);
            for (var x = floor; x < 0; x += 3)
            {
                retVal.Add(x);
            }

            for (var x = 0; x <= ceiling; x += 3)
            {
                retVal.Add(x);
            }

            if (ceiling != max)
                retVal.Add(max);

            return retVal;
        }
    }

}
