/*
 * Names three chart kinds with fixed integer values zero to two.
 */
namespace Daltetia.Tune.Charting
{
    public enum ChartTypes
    {
        XOver = 0,
        Eq = 1,
        HighPass = 2,
    }
}
