/*
 * Converts a frequency into the width of the step between neighbouring points on a fixed
 * logarithmic grid of 500 points running up to 35000. The constructor builds the grid once per
 * instance, Convert only reads it, and ConvertBack is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Daltetia.Tune.Charting.Converters
{
    public sealed class FrequencyInrementModifierConverter : IValueConverter
    {
        private Dictionary<int, double> _frequencies;

        public FrequencyInrementModifierConverter()
        {
            var range = System.Math.Log10(10);
            // Upper end of the grid: log10(35000) is about 4.544, so point 500 lands on 35000
            // after rounding.
            var maxRange = System.Math.Log10(35000);
            const int scale = 500;
            // Equal step in log10 space, about 0.009088, so each grid point is about 2.1% above
            // the one before it.
            var delta = (maxRange / scale);

            _frequencies = Enumerable.Range(1, scale)
                                     .Select(i => new { key = i, 
                                                              Freq = System.Math.Round(System.Math.Pow(10, delta * i), 1, MidpointRounding.AwayFromZero)})
                                     .ToDictionary(k => k.key,
                                                   v => v.Freq);

        }

        public object Convert(object         value,
                              Type           targetType,
                              object         parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Throws InvalidCastException unless value is a boxed double.
            var freq = (double)value;

            // Takes the first two grid points, in enumeration order, whose value is at least freq;
            // for freq 1000 these are points 331 and 332, about 1019.0 and 1040.5.
            var freqs = _frequencies.Where(i => i.Value >= freq)
                                    .Take(2)
                                    .ToList();
            if (freqs.Count < 2)
                freqs = _frequencies.Skip(_frequencies.Count - 2).ToList();

            // At or above the second-to-last grid point fewer than two entries remain, so the
            // last two grid points are used.
            var start  = freqs[0];
            var end    = freqs[1];
            // The step width is rounded to one decimal, so the example above gives 21.5.
            return System.Math.Round(end.Value - start.Value, 1, MidpointRounding.AwayFromZero);
        }

        public object ConvertBack(object         value,
                                  Type           targetType,
                                  object         parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Only one-way binding is supported, so converting back always throws.
            throw new NotImplementedException();
        }
    }
}
