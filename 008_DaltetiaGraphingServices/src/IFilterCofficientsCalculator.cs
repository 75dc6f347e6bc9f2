/*
 * Contract that turns a frequency, boost and slope into Biquad values.
 */
namespace Daltetia.Graphing.Services
{
    public interface IFilterCofficientsCalculator
    {
        Biquad[] Calc(double freq, double boost, double slope);
    }
}
