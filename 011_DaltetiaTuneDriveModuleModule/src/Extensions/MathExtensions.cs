/*
 * Rounds a double to a chosen number of significant figures.
 */
using System;

namespace Daltetia.TuneDriveModule.Module.Extensions 
    {
    static class MathExtensions
    {
    public static double ToSignificantFigures(this double value, int significantFigures)
        {
        if (value == 0) return 0;
        // For 1234.5 and 2 figures, floor(3.09) + 1 - 2 = 2 gives factor 100, Round(12.345) = 12,
        // and the result is 1200.
        var factor = System.Math.Pow(10, System.Math.Floor(System.Math.Log10(System.Math.Abs(value))) + 1 - significantFigures);
        return factor * System.Math.Round(value / factor);
        }
    }
}
