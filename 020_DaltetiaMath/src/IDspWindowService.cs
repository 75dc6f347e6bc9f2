/*
 * Contract for building a window of a given size from alpha and x.
 */
namespace Daltetia.Math
{
    public interface IDspWindowService
    {
        double[] Create(int size, float alpha, float x);
    }
}
