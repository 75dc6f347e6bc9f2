/*
 * Builds both shelf calculators from one template by supplying the sign of the z^-1 terms (2 for
 * high, -2 for low), a slope modifier and two gain-dependent modifiers. The isCalcFromZeroDb flag
 * swaps in the zero-dB frequency modifier and inverts the slope factor.
 */
using System;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public sealed class ShelfFilterCofficientsCalculatorFactory
    {
        public IFilterCofficientsCalculator CreateHighShelf(bool isCalcFromZeroDb, BiquadConformalMapFactory factory)
        {
            var dynamicModifier = (isCalcFromZeroDb) ? CreateFromZeroDbFreqModifier() : CreateFreqModifier();
            var dynamicBendModifier = (isCalcFromZeroDb) ? new Func<double, double>(bend => 1/bend) : (bend => bend);

            return new ShelfFilterCofficientsCalculatorTemplate(factory, 2, slope => slope/12, dynamicModifier, dynamicBendModifier);
        }

        public IFilterCofficientsCalculator CreateLowShelf(bool isCalcFromZeroDb, BiquadConformalMapFactory factory)
        {
            var dynamicModifier = (isCalcFromZeroDb) ? CreateFromZeroDbFreqModifier() : CreateFreqModifier();
            var dynamicBendModifier = (isCalcFromZeroDb) ? new Func<double, double>(bend => 1 / bend) : (bend => bend);

            // Low shelves invert the slope factor: slope 6 gives 2 here, against 0.5 for the high
            // shelf.
            return new ShelfFilterCofficientsCalculatorTemplate(factory, -2, slope => 12/slope, dynamicModifier, dynamicBendModifier);
        }

        private Func<double, double> CreateFromZeroDbFreqModifier()
        {
            var root2 = Math.Sqrt(2);
            var fini = 1/root2;

            return new Func<double, double>
                (a =>
                {
                    var retval = fini;

                    // For a linear gain between 0.5 and 2, roughly ±6 dB, the result is sqrt(a).
                    // Above that range it holds at root 2 and below it at 1/root 2, so both edges
                    // meet without a jump.
                    if (a < 2 && a > 0.5) return Math.Sqrt(a);
                    if (a > 1) return root2;

                    return retval;
                });
        }

        private Func<double, double> CreateFreqModifier()
        {
            var root2 = Math.Sqrt(2);

                return new Func<double, double>
                    (a =>
                    {
                        var retval = a * root2;

                        // The middle band is the same, but outside it the result keeps scaling
                        // with gain: a = 4 gives 4/root 2 = 2.828 and a = 0.25 gives 0.354. At 2
                        // and 0.5 it meets sqrt(a).
                        if (a < 2 && a > 0.5) retval = Math.Sqrt(a);
                        else if (a > 1) retval = a/root2;
                        
                        return retval;
                    });
        }
    }
}
